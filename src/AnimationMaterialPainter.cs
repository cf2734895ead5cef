/*
 * Handles animation events by tweening material shader properties and sun lighting colours with
 * DOTween. The event's stringParameter selects blocks by name, and every block with that name is
 * tweened. floatParameter gives the tween duration in seconds. For the sun fades, intParameter
 * indexes sunColorBlock.
 */
using System;
using UnityEngine;
using TelveVia;
using DG.Tweening;

public class AnimationMaterialPainter : MonoBehaviour
{
	[Serializable]
	public class PropertyBlock
	{
		[Tooltip( "Name of the PropertyBlock" )]
		public string blockName;
		[Tooltip( "Material you want to animate" )]
		public Material mat;
		[Tooltip( "Material's Shader Property string" )]
		public string property;
	}

	[Tooltip( "Specific properties to update" )]
	public PropertyBlock[] propertyBlocks;

	[Serializable]
	public class ColorBlock
	{
		[Tooltip( "Name of the ColorBlock" )]
		public string blockName;
		[Tooltip( "Material you want to animate" )]
		public Material mat;
		[Tooltip( "Material's Shader Property string" )]
		public string property;
		[Tooltip( "Color" )]
		public Color color;
	}

	[Tooltip( "Specific properties to update" )]
	public ColorBlock[] colorBlocks;

	[Tooltip( "Specific properties to update" )]
	public Color[] sunColorBlock;

	/// <summary>
	/// intParameter is read as a percentage: 75 tweens the property to 0.75.
	/// </summary>
	public void TriggerMaterialFade( AnimationEvent evt )
	{
		string s = evt.stringParameter;
		float f = evt.floatParameter;
		float i = evt.intParameter / 100.0f;

		for ( int j = 0; j < propertyBlocks.Length; j ++ )
		{
			PropertyBlock pb = propertyBlocks[j];

			if ( pb.blockName == s )
			{
				pb.mat.DOFloat( i, pb.property, f );
			}
		}
	}

	/// <summary>
	/// Tweens matching float properties to 1; FadeOut below does the same toward 0.
	/// </summary>
	public void FadeIn( AnimationEvent evt )
	{
		string s = evt.stringParameter;
		float f = evt.floatParameter;

		for ( int j = 0; j < propertyBlocks.Length; j ++ )
		{
			PropertyBlock pb = propertyBlocks[j];

			if ( pb.blockName == s )
			{
				pb.mat.DOFloat( 1, pb.property, f );
			}
		}
	}

	public void FadeOut( AnimationEvent evt )
	{
		string s = evt.stringParameter;
		float f = evt.floatParameter;

		for ( int j = 0; j < propertyBlocks.Length; j ++ )
		{
			PropertyBlock pb = propertyBlocks[j];

			if ( pb.blockName == s )
			{
				pb.mat.DOFloat( 0, pb.property, f );
			}
		}
	}

	/// <summary>
	/// Tweens to the block's own colour, so the event carries only the name and the duration.
	/// </summary>
	public void TriggerColorFade( AnimationEvent evt )
	{
		string s = evt.stringParameter;
		float f = evt.floatParameter;

		for ( int j = 0; j < colorBlocks.Length; j ++ )
		{
			ColorBlock pb = colorBlocks[j];

			if ( pb.blockName == s )
			{
				pb.mat.DOColor( pb.color, pb.property, f );
			}
		}
	}

	/// <summary>
	/// An index outside sunColorBlock throws. The getter and setter lambdas read and write
	/// SunLight.instance on every tween step.
	/// </summary>
	public void SunPlanetAmbientFade(AnimationEvent evt)
	{
		int i = evt.intParameter;
		Color to = sunColorBlock[i];

		DOTween.To( ()=> SunLight.instance.planetAmbient, x => SunLight.instance.planetAmbient = x, to, evt.floatParameter );
	}

	public void SunAmbientColorFade(AnimationEvent evt)
	{
		int i = evt.intParameter;
		Color to = sunColorBlock[i];

		DOTween.To( ()=> SunLight.instance.ambientColor, x => SunLight.instance.ambientColor = x, to, evt.floatParameter );
	}

	public void SunLightFade(AnimationEvent evt)
	{
		int i = evt.intParameter;
		Color to = sunColorBlock[i];

		DOTween.To( ()=> SunLight.instance.mLight.color, x => SunLight.instance.mLight.color = x, to, evt.floatParameter );
	}

}
