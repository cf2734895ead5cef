/*
 * Message of the day read from a server reply: title, body text, priority and two images.
 * OnMOTDUpdated fires after every read, whether or not any value changed, so listeners can redraw
 * from the fields.
 */
using System;
using static NetMsg;
using UnityEngine.Assertions;
using static JsonSerializable;

namespace TalreRia {
	public class MOTD : ISerializable {
		public string title;                // title
		public string text;                 // body of MOTD
		public int priority;                // priority
		public ImageRef image;              // pic
		public ImageRef bg_image;           // bg_pic

		public event Action OnMOTDUpdated;

		public void Serialize( IStreamSerializer s ) {
			s.Serialize( "title", ref title );
			s.Serialize( "text", ref text );
			s.Serialize( "priority", ref priority );
			s.Serialize( "image", ref image );
			s.Serialize( "bg_image", ref bg_image );
			if( OnMOTDUpdated != null ) {
				OnMOTDUpdated();
			}
		}
	}
}
