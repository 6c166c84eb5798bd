using System.Threading.Tasks;
using System.Windows;
using Demo_DataBase;
using Dratavex.Biometric;

namespace SoltaVia
{
	/// <summary>
	/// Asks for one finger, captures it from the reader and hands its image and template to
	/// AddUpWindow.FinishEnroll. Closes with nothing when no sample comes.
	/// </summary>
	public class EnrollWindow : Window
	{
		public EnrollWindow(AddUpWindow owner, FingerId id)
		{
			Owner = owner;
			Title = id.ToString();
			Content = Properties.Resources.VR_PLACE_FINGER;
			Width = 300;
			Height = 120;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ContentRendered += (s, e) => Task.Run(() =>
			{
				BiometricSample sample = BiometricCapture.SynchronousSampleCapture();
				if (sample != null)
				{
					byte[] tpt = BiometricCore.Extract(sample);
					sample.Convert(VImageFormat.BITMAP);
					Dispatcher.Invoke(() => owner.FinishEnroll(id, sample.buffer, tpt));
				}
				Dispatcher.Invoke(Close);
			});
		}
	}
}
