using System;
using System.Collections.Generic;

namespace Demo_DataBase
{
	/// <summary>
	/// A person of the database. The document identifies the person; finger images and
	/// templates are keyed by SoltaVia.FingerId.
	/// </summary>
	public class Person
	{
		public string Name { get; set; }
		public string Document { get; set; }
		public DateTime BirthDate { get; set; }
		public byte[] photo;
		public Dictionary<int, byte[]> fingers = new Dictionary<int, byte[]>();
		public Dictionary<int, byte[]> fingersTpt = new Dictionary<int, byte[]>();
	}
}
