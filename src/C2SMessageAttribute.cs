/*
 * An attribute type with no fields, carrying no data beyond its presence.
 */
using System;

public class C2SMessageAttribute:Attribute
{
	public C2SMessageAttribute(){}
}
