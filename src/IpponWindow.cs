/*
 * Shows the score and result screen. ShowIppon fills both ScorePanels from per-field
 * FieldScoreInfo lists and reveals the result text after a delay. ShowSurrender skips the scoring
 * and reveals it at once. Each panel renders every field as a formula of labels, then flips them
 * to numbers one part at a time while counting up the total. A click closes the window only after
 * the result text has appeared.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Threading.Tasks;
using System.Collections.Generic;

public class FieldScoreInfo
{
	public int baseScore;
	public int addScore;
	
	public bool doubleScore;
	public bool defensiveScore;
	
	public bool surrender;
}

public class ScoreDetailInfo
{
	public string text;
	public string flip;
	
	public ScoreDetailInfo(string _text,string _flip="")
	{
		text = _text;
		flip = _flip;
	}
}

public class IpponWindow : BaseWindow
{
	[BindPath]
	Button buttonSelf;
	[BindPath("Result")]
	Text textResult;
	[BindPath("Result","TextTween")]
	Tweener.TweenerCtrl tweenerctrlTextTween;
	[BindPath("SelfArea")]
	ScorePanel selfScore;
	[BindPath("EnemyArea")]
	ScorePanel enemyScore;
	
	string[] rsltText = new string[]{ "对手得分","得分","落败","获胜" };
	
	public readonly SyncValue<bool> tweenScoreComplete = new SyncValue<bool>{ value=false };
	
	public IpponWindow()
	{
		buttonSelf.onClick.AddListener(()=>{
			if(tweenScoreComplete.value)
			{
				Hide();
				tweenScoreComplete.value = false;
			}
		});
	}
	
	public static IpponWindow sington{ get{ return Sington<IpponWindow>.instance; } }
	
	public async void ShowIppon(IEnumerable<FieldScoreInfo> self,IEnumerable<FieldScoreInfo> enemy,bool win,bool completed)
	{
		Show();
		selfScore.ShowScore(self);
		enemyScore.ShowScore(enemy);
		
		// The index is win + 2 × completed, so a win that is completed gives 3. This matches
		// ShowSurrender, which uses 3 for a win and 2 otherwise.
		int rslt = 0;
		if(win) rslt ++;
		if(completed) rslt += 2;
		
		textResult.text = rsltText[rslt];
		textResult.gameObject.SetActive(false);
		
		// Control returns to the caller here, and the result text appears 4200 ms later.
		await Task.Delay(4200);
		
		ShowResultText();
	}
	
	public void ShowSurrender(bool win)
	{
		Show();
		
		textResult.text = rsltText[win ? 3 : 2];
		// The losing side gets a single surrender part and the winner an empty list.
		selfScore.ShowEmpty(!win);
		enemyScore.ShowEmpty(win);
		
		ShowResultText();
	}
	
	public override void Show()
	{
		PopWindow.Cancel();
		
		base.Show();
	}
	
	void ShowResultText()
	{
		textResult.gameObject.SetActive(true);
		tweenerctrlTextTween.Replay();
		
		// Setting this lets the click handler close the window, and the handler resets it to
		// false.
		tweenScoreComplete.value = true;
	}
	
	public class ScorePanel : BaseUIGroup
	{
		[BindPath("Tweener")]
		Tweener.TweenerCtrl tweenerTweener;
		[BindPath("Score")]
		Text textScore;
		[BindPath("ScorePart")]
		ViewListRoot viewlistrootScorePart;
		[BindPath("ScoreName")]
		GameObject gameobjectScoreName;
		
		ViewList<FieldScoreInfo,ScorePartGroup> partList;
		
		public ScorePanel(GameObject _go):base(_go)
		{
			partList = viewlistrootScorePart.Build<FieldScoreInfo,ScorePartGroup>();
		}
		
		public void ShowScore(IEnumerable<FieldScoreInfo> info)
		{
			gameobjectScoreName.SetActive(true);
			
			tweenerTweener.Replay();
			
			partList.Adapt(info);
			
			textScore.text = string.Empty;
			UpdateAttach.Start(SumByPart());
		}
		
		public void ShowEmpty(bool surrender)
		{
			gameobjectScoreName.SetActive(false);
			
			textScore.text = string.Empty;
			
			tweenerTweener.Replay();
			
			// Repeat with a count of 1 or 0 shows a single surrender part or none at all.
			partList.Adapt(Enumerable.Repeat(new FieldScoreInfo{surrender=true},surrender?1:0));
		}
		
		IEnumerator SumByPart()
		{
			// Waits one second before the first part is flipped.
			foreach(var rate in SundryTools.Frames(1)) yield return null;
			
			int sum = 0;
			foreach(var part in partList.shown)
			{
				FieldScoreInfo info = part.Flip();
				
				// A defensive part counts up the digit after the decimal point over 0.3 s and
				// leaves sum unchanged.
				if(info.defensiveScore)
				{
					foreach(var rate in SundryTools.Frames(0.3f))
					{
						textScore.text = string.Format("{0}.{1}",sum,(int)(5*rate));
						yield return null;
					}
					
					continue;
				}
				
				// For example, base 6 with add 2, doubled, gives (6+2)×2 = 16, counted up from the
				// running sum over 0.6 s.
				int partScore = info.baseScore + info.addScore;
				if(info.doubleScore) partScore *= 2;
				
				foreach(var rate in SundryTools.Frames(0.6f))
				{
					textScore.text = ( sum + (int)(partScore * rate) ).ToString();
					yield return null;
				}
				
				sum += partScore;
			}
		}
	}
	class ScorePartGroup:BaseUIGroup, IView<FieldScoreInfo>
	{
		[BindPath]
		ViewListRoot viewlistrootSelf;
		
		ViewList<ScoreDetailInfo,ScoreDetailGroup> textList;
		
		public ScorePartGroup(GameObject _go):base(_go)
		{
			textList = viewlistrootSelf.Build<ScoreDetailInfo,ScoreDetailGroup>();
		}
		
		FieldScoreInfo scoreInfo;
		public void SetData(FieldScoreInfo _data)
		{
			scoreInfo = _data;
			
			textList.Adapt(GetText());
		}
		
		IEnumerable<ScoreDetailInfo> GetText()
		{
			if(scoreInfo.surrender)
			{
				yield return new ScoreDetailInfo("放弃对局");
				
				yield break;
			}
			
			if(scoreInfo.defensiveScore)
			{
				yield return new ScoreDetailInfo("后手","0.5");
				
				yield break;
			}
			
			// Brackets are emitted only when an addition is then doubled; a zero addScore leaves
			// out the "+" pair entirely.
			bool brackets = scoreInfo.addScore>0 && scoreInfo.doubleScore;
			if(brackets) yield return new ScoreDetailInfo("(");
			
			yield return new ScoreDetailInfo("牌数",scoreInfo.baseScore.ToString());
			if(scoreInfo.addScore>0)
			{
				yield return new ScoreDetailInfo("+");
				yield return new ScoreDetailInfo("加分",scoreInfo.addScore.ToString());
			}
			
			if(brackets) yield return new ScoreDetailInfo(")");
			
			if(scoreInfo.doubleScore)
			{
				yield return new ScoreDetailInfo("×");
				yield return new ScoreDetailInfo("加倍","2");
			}
		}
		
		public FieldScoreInfo Flip()
		{
			foreach(ScoreDetailGroup item in textList.shown) item.Flip();
			return scoreInfo;
		}
	}
	class ScoreDetailGroup:SingleUI<Text>,IView<ScoreDetailInfo>
	{
		string flipText;
		
		public ScoreDetailGroup(GameObject _go):base(_go){}
		
		public void SetData(ScoreDetailInfo _data)
		{
			ui.text = _data.text;
			flipText = _data.flip;
			
			// The width fits the current text plus 24 units of padding and is not refitted when
			// Flip swaps in the number.
			ui.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ui.preferredWidth + 24);
		}
		
		public void Flip()
		{
			// Labels with an empty flip value, such as operators and brackets, stay as they are.
			if(flipText.Length > 0) UpdateAttach.Start(FlipTween());
		}
		
		IEnumerator FlipTween()
		{
			// Rotates the label edge-on about X, swaps the text while it is edge-on, then rotates
			// back in from the opposite side, 0.3 s for each half.
			Quaternion half = Quaternion.Euler(90,0,0);
			
			foreach(var rate in SundryTools.Frames(0.3f))
			{
				go.transform.localRotation = Quaternion.Lerp(Quaternion.identity,half,rate);
				
				yield return null;
			}
			
			ui.text = flipText;
			half = Quaternion.Euler(-90,0,0);
			
			foreach(var rate in SundryTools.Frames(0.3f))
			{
				go.transform.localRotation = Quaternion.Lerp(half,Quaternion.identity,rate);
				
				yield return null;
			}
		}
	}
}
