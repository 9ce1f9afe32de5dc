/*
 * Tracks the card ids played onto one field and the field's current colour. Enter records an id
 * and returns where the card should sit in the given parent's space. BoomCard removes exploded
 * ids. Dyeing recolours the field with a fading overlay, which fades back out once the field
 * empties. Reset clears both the cards and any dye.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FieldView:BaseUIGroup
{
	[BindPath("Halo")]
	Image imageHalo;
	[BindPath("Dyeing")]
	Image imageDyeing;
	
	public readonly CardColor baseColor;
	
	public FieldView(GameObject _go,CardColor _color):base(_go)
	{
		baseColor = _color;
		
		imageHalo.sprite = Resources.Load<Sprite>(string.Format("Image/Halo_{0}",baseColor));
		
		Show();
	}
	
	public CardColor fieldColor{ get; private set; }
	
	Vector3 GetOffset(int order,bool self)
	{
		// Cards step 60 units to the right from -330, so order 1 gives x = -270, with y = -25 for
		// self and 25 for the other side.
		return new Vector3(order*60-330,self?-25:25);
	}
	
	List<int> _fieldCard = new List<int>();
	
	public IEnumerable<int> fieldCard{ get{ return _fieldCard; } }
	
	public int topCard{ get{ return _fieldCard.Count>0 ? _fieldCard[_fieldCard.Count-1] : -1; } }
	
	public TransformMerge Enter(int cardId,Transform parent,bool self)
	{
		_fieldCard.Add(cardId);
		
		Vector3 point = go.transform.TransformPoint(GetOffset(_fieldCard.Count, self));
		
		return new TransformMerge{
			position = parent.InverseTransformPoint(point),
			scale = Vector3.one * 0.5f,
			rotation = Quaternion.Euler(0,0,(self?0:180)+UnityEngine.Random.Range(-5f,5f)),
		};
	}
	
	public void Reset()
	{
		fieldColor = baseColor;
		
		imageDyeing.gameObject.SetActive(false);
		
		_fieldCard.Clear();
	}
	
	public void BoomCard(HashSet<int> boomed)
	{
		// Passing Remove as the predicate drops each matching id from both collections. An id
		// placed twice on the field is therefore removed only once, and the ids left in boomed
		// were not on this field.
		_fieldCard.RemoveAll(boomed.Remove);
		
		if(_fieldCard.Count==0 && imageDyeing.gameObject.activeSelf)
		{
			fieldColor = baseColor;
			UpdateAttach.Start(RestoreDyeing());
		}
	}
	
	public void Dyeing(CardColor color)
	{
		fieldColor = color;
		
		imageDyeing.sprite = Resources.Load<Sprite>(string.Format("Image/Dyeing_{0}",color));
		imageDyeing.gameObject.SetActive(true);
		
		UpdateAttach.Start(DyeingTween());
	}
	
	IEnumerator DyeingTween()
	{
		foreach(var rate in SundryTools.Frames(0.5f))
		{
			imageDyeing.color = new Color(1,1,1,rate);
			
			yield return null;
		}
	}
	
	IEnumerator RestoreDyeing()
	{
		foreach(var rate in SundryTools.Frames(0.5f))
		{
			imageDyeing.color = new Color(1,1,1,1-rate);
			
			yield return null;
			
			// Dyed again during the fade: the new dye keeps the image.
			if(fieldColor!=baseColor) yield break;
		}
		
		imageDyeing.gameObject.SetActive(false);
	}
}
