/*
 * One community news entry read from a reply: title, date text, link and image. The date is kept
 * as the string sent, with no parsing.
 */
using static NetMsg;
using UnityEngine.Assertions;
using static JsonSerializable;

namespace TalreRia {
	public class Community : ISerializable {
		public string title;
		public ImageRef image;
		public string date;
		public string url;

		public void Serialize( IStreamSerializer s ) {
			s.Serialize( "title", ref title );
			s.Serialize( "date", ref date );
			s.Serialize( "url", ref url );
			s.Serialize( "image", ref image );
		}
	}
}
