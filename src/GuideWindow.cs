/*
 * A paged guide made of a content strip with one page per child. The strip can be dragged
 * horizontally or stepped with the Prev and Next buttons. During a drag the page index follows the
 * strip's position. On release or on a button press, Magnet snaps the strip to that page. Reaching
 * the last page enables Home, which hides the window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GuideWindow:BaseWindow
{
	[BindPath("Home")]
	Button buttonHome;
	[BindPath("Prev")]
	Button buttonPrev;
	[BindPath("Next")]
	Button buttonNext;
	[BindPath("Page")]
	Text textPage;
	[BindPath("Mask")]
	EventTrigger eventtriggerMask;
	[BindPath("Mask","Content")]
	RectTransform recttransformContent;
	[BindPath("Magnet")]
	Magnet magnetMagnet;
	
	public GuideWindow()
	{
		buttonHome.onClick.AddListener(Hide);
		
		maxPage = recttransformContent.childCount - 1;
		
		eventtriggerMask.AddTrigger(EventTriggerType.Drag,(BaseEventData _event)=>{
			// The pointer delta is divided by the root canvas scale to turn screen pixels into
			// local units.
			recttransformContent.localPosition += new Vector3((_event as PointerEventData).delta.x / rootCanvas.localScale.x,0);
			SetPage(Mathf.FloorToInt( -recttransformContent.localPosition.x / pageWidth ));
		});
		
		int _beginDragPage = 0;
		float _beginDragPos = 0;
		
		eventtriggerMask.AddTrigger(EventTriggerType.BeginDrag,()=>{
			_beginDragPage = currPage;
			_beginDragPos = recttransformContent.localPosition.x;
		});
		
		eventtriggerMask.AddTrigger(EventTriggerType.EndDrag,()=>{
			if(currPage == _beginDragPage)
			{
				float delta = recttransformContent.localPosition.x - _beginDragPos;
				
				// A drag of more than 100 units that stayed within one page still turns the page.
				// For example, a delta of -150 moves to the next page, and +150 to the previous
				// one.
				if(Mathf.Abs(delta) > 100)
				{
					SetPage(delta > 0 ? currPage-1 : currPage+1);
				}
			}
			
			Magnet();
		});
		
		buttonPrev.onClick.AddListener(()=>{
			SetPage(currPage-1);
			Magnet();
		});
		
		buttonNext.onClick.AddListener(()=>{
			SetPage(currPage+1);
			Magnet();
		});
		
		pageWidth = (eventtriggerMask.transform as RectTransform).rect.width;
		SetPage(0);
	}
	
	public static GuideWindow sington{ get{ return Sington<GuideWindow>.instance; } }
	
	protected override bool isStageWindow{ get{ return true; } }
	
	int currPage;
	int maxPage;
	
	float pageWidth;
	
	void SetPage(int page)
	{
		currPage = Mathf.Clamp(page,0,maxPage);
		
		buttonPrev.gameObject.SetActive(currPage > 0);
		buttonNext.gameObject.SetActive(currPage < maxPage);
		
		textPage.text = string.Format("{0}/{1}",currPage+1,maxPage+1);
	}
	
	void Magnet()
	{
		if(currPage == maxPage) buttonHome.interactable = true;
		magnetMagnet.StartMagnet(-pageWidth * currPage);
	}
}
