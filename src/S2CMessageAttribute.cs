/*
 * Another empty attribute type that declares only a parameterless constructor.
 */
using System;

public class S2CMessageAttribute:Attribute
{
	public S2CMessageAttribute(){}
}
