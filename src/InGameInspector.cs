/*
 * Draws a live editor for the public int and float fields of whatever Component is set as Source.
 * On every OnGUI pass it reflects over the fields and draws a name label for each. Int and float
 * fields also get a text field, and parsed edits are written back into the component. Fields of
 * any other type get only the label.
 */
using UnityEngine;
using System.Reflection;
using System;

public class InGameInspector : MonoBehaviour
{
	public Component Source { get; set; }

	//------------------------------------------------------------------------------------
	private void OnGUI ()
	{
		if (Source != null)
		{
			Type sourceType = Source.GetType();
			foreach(FieldInfo field in sourceType.GetFields())
			{
				if ( !field.IsPublic ) continue;

				GUILayout.BeginHorizontal();
				GUILayout.Label(field.Name);

				if ( field.FieldType == typeof(int) )
				{
					int intVal = Convert.ToInt32( field.GetValue( Source ) );
					int newIntVal;
					// An edit is written only if the text parses as an int and differs from the
					// current value. Non-numeric typing is therefore dropped on the next redraw.
					if ( int.TryParse( GUILayout.TextField( intVal.ToString() ), out newIntVal ) && newIntVal != intVal )
					{
						field.SetValue( Source, newIntVal );
					}
				}
				else if ( field.FieldType == typeof(float) )
				{
					float floatVal = Convert.ToSingle( field.GetValue( Source ) );
					string floatText = floatVal.ToString("0.00");
					string newFloatVal = GUILayout.TextField( floatText );
					float floatResult;
					// The text is first compared with the two-decimal string shown. This keeps an
					// untouched field from being rounded: a value of 1.234 displays as "1.23" but
					// stays 1.234 until the text is edited.
					if ( newFloatVal != floatText && float.TryParse( newFloatVal, out floatResult ) && floatResult != floatVal )
					{
						field.SetValue( Source, floatResult );
					}
				}

				GUILayout.EndHorizontal();
			}
		}
		else
		{
		}
	}
}
