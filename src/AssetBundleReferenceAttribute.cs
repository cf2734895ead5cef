/*
 * Field attribute carrying a Type, readable by a Unity property drawer.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field)]
public class AssetBundleReferenceAttribute : PropertyAttribute
{
	public AssetBundleReferenceAttribute(Type t)
	{
		type = t;
	}
	
	public Type type
	{
		get; private set;
	}
}
