/*
 * Shows a transient text message. Emerge builds one under the root canvas, sizes its width to the
 * text and shows it, then destroys its GameObject once the tweener's duration has passed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class EmergeMessage:BaseUIGroup
{
	[BindPath]
	RectTransform recttransformSelf;
	[BindPath]
	Tweener.TweenerCtrl tweenerSelf;
	[BindPath("Content")]
	Text textContent;
	
	EmergeMessage(string text) : base()
	{
		go.transform.SetParent(BaseWindow.rootCanvas,false);
		
		textContent.text = text;
		recttransformSelf.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,textContent.preferredWidth);
		
		tweenerSelf.StartCoroutine(DestroyAfterHide());
	}
	
	IEnumerator DestroyAfterHide()
	{
		yield return new WaitForSeconds(tweenerSelf.during);
		
		Object.Destroy(go);
	}
	
	public static void Emerge(string text)
	{
		new EmergeMessage(text).Show();
	}
}
