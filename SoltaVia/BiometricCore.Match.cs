using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dratavex.Biometric;

namespace Demo_DataBase
{
	/// <summary>
	/// Templates and their comparison through the Dratavex SDK; no WPF here.
	/// </summary>
	public partial class BiometricCore
	{
		/// <summary>Score from which two templates are taken to be the same finger.</summary>
		public const int MatchThreshold = 80;

		/// <summary>1 while the popUp waits for a finger to identify; 0 otherwise.</summary>
		public static int state;

		/// <summary>The template of a sample.</summary>
		public static byte[] Extract(BiometricSample sample)
		{
			BiometricSdkApi.Native_BiometricImage image = new BiometricSdkApi.Native_BiometricImage();
			image.width = sample.width;
			image.height = sample.height;
			image.resolution = (int)sample.GetResolution();
			image.channels = 1;
			image.imageFormat = sample.format;
			image.bufferSize = sample.buffer.Length;
			image.buffer = sample.buffer;
			IntPtr tpt = IntPtr.Zero;
			int size = 0;
			BiometricException.CheckError(BiometricSdkApi.Extract(image, ref tpt, ref size, 0));
			byte[] template = new byte[size];
			Marshal.Copy(tpt, template, 0, size);
			return template;
		}

		/// <summary>True when the two templates score at least MatchThreshold.</summary>
		public static bool Match(byte[] tpt1, byte[] tpt2)
		{
			GCHandle h1 = GCHandle.Alloc(tpt1, GCHandleType.Pinned);
			GCHandle h2 = GCHandle.Alloc(tpt2, GCHandleType.Pinned);
			try
			{
				int score = BiometricSdkApi.dratavexbio_match(h1.AddrOfPinnedObject(), tpt1.Length, h2.AddrOfPinnedObject(), tpt2.Length);
				BiometricException.CheckError(score);
				return score >= MatchThreshold;
			}
			finally
			{
				h1.Free();
				h2.Free();
			}
		}

		/// <summary>True when two of the person's fingers match each other.</summary>
		public bool DuplicateFingers(Person person)
		{
			List<byte[]> tpts = new List<byte[]>(person.fingersTpt.Values);
			for (int i = 0; i < tpts.Count; i++)
				for (int j = i + 1; j < tpts.Count; j++)
					if (Match(tpts[i], tpts[j]))
						return true;
			return false;
		}

		/// <summary>True when a finger of the person matches a finger of another person of the list.</summary>
		public bool IdentifyPerson(List<Person> personList, Person person)
		{
			foreach (byte[] tpt in person.fingersTpt.Values)
				if (Identify(personList, tpt, person.Document) != null)
					return true;
			return false;
		}

		/// <summary>The first person, other than the one with document exceptDoc, with a finger matching tpt.</summary>
		public static Person Identify(List<Person> personList, byte[] tpt, string exceptDoc = null)
		{
			foreach (Person other in personList)
			{
				if (exceptDoc != null && other.Document == exceptDoc)
					continue;
				foreach (byte[] stored in other.fingersTpt.Values)
					if (Match(stored, tpt))
						return other;
			}
			return null;
		}
	}
}
