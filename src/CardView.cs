/*
 * Drives the view of a single card. SetCard fills in the face sprite, number and skill label from
 * a CardInfo, and it hides the overlay and restores full opacity. Discolor lays a coloured overlay
 * on top and fades it in. Clicks are passed on to the replaceable onClick action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CardView : BaseUIGroup
{
	[BindPath]
	Image imageSelf;
	[BindPath]
	Button buttonSelf;
	[BindPath("Discolor")]
	Image imageDiscolor;
	[BindPath("Number1")]
	Text textNumber1;
	[BindPath("Number2")]
	Text textNumber2;
	[BindPath("Skill")]
	Text textSkill;
	
	Graphic[] graphics;
	
	public Action onClick;
	
	public CardView(GameObject _go):base(_go)
	{
		// Collected once, including inactive children, so SetAlpha also reaches graphics that are
		// hidden when it runs.
		graphics = go.GetComponentsInChildren<Graphic>(true);
		
		buttonSelf.onClick.AddListener(()=>onClick?.Invoke());
	}
	
	public CardInfo card{ get; private set; }
	
	public CardStateType state = CardStateType.Discard;
	
	public void SetAlpha(float alpha)
	{
		foreach(Graphic graphic in graphics)
		{
			Color c = graphic.color;
			c.a = alpha;
			graphic.color = c;
		}
	}
	
	public void SetCard(CardInfo _card)
	{
		card = _card;
		
		CardColor color = (CardColor)_card.color;
		
		imageSelf.sprite = Resources.Load<Sprite>(string.Format("Image/Card_{0}",color));
		
		imageDiscolor.gameObject.SetActive(false);
		
		textNumber2.text = textNumber1.text = _card.number.ToString();
		// A skill key ending in "-num" turns the number gray; any other skill shows it in the
		// card's own colour.
		textNumber2.color = textNumber1.color = _card.skill.EndsWith("-num") ? ViewColor.of.gray : ViewColor.of[color];
		
		// An empty skill key gives an empty label; any other key is looked up in the SkillLang
		// table for its display name.
		textSkill.text = card.skill.Length > 0 ? DataMap<string,SkillLang>.data[_card.skill].showName : string.Empty;
		
		SetAlpha(1);
	}
	
	public void Discolor(CardColor color)
	{
		imageDiscolor.sprite = Resources.Load<Sprite>(string.Format("Image/Discolor_{0}",color));
		imageDiscolor.gameObject.SetActive(true);
		
		UpdateAttach.Start(DiscolorTween());
	}
	
	IEnumerator DiscolorTween()
	{
		foreach(var rate in SundryTools.Frames(0.5f))
		{
			imageDiscolor.color = new Color(1,1,1,rate);
			
			yield return null;
		}
	}
}
