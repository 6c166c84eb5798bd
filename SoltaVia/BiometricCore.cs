using System;
using System.Collections.Generic;
using System.Windows;
using Dratavex.Biometric;

namespace Demo_DataBase
{
	/// <summary>
	/// Listens to the fingerprint readers. While state is 1, a finger placed on a reader is
	/// identified against the database and the person found is shown.
	/// </summary>
	public partial class BiometricCore : ICaptureListener
	{
		private static BiometricCore instance;

		/// <summary>The window asking to place a finger, shown by the caller.</summary>
		public Window popUp;

		/// <summary>Starts the SDK the first time and makes a new popUp owned by owner.</summary>
		public static BiometricCore Initialize(Window owner)
		{
			if (instance == null)
			{
				instance = new BiometricCore();
				BiometricCapture.StartSDK(instance);
			}
			instance.popUp = new Window
			{
				Owner = owner.IsLoaded ? owner : null,
				Content = SoltaVia.Properties.Resources.VR_PLACE_FINGER,
				Width = 300,
				Height = 120,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			instance.popUp.Closed += (s, e) => state = 0;
			return instance;
		}

		public void OnPlug(IBiometricCaptureDevice device)
		{
			device.StartReader(this);
		}

		public void OnSampleAcquired(IBiometricCaptureDevice device, BiometricSample sample)
		{
			if (state != 1)
				return;
			List<Person> personList = new List<Person>();
			DataBase.GetAll(ref personList);
			Person found = Identify(personList, Extract(sample));
			if (found == null)
				return;
			state = 0;
			popUp.Dispatcher.BeginInvoke(new Action(() =>
			{
				popUp.Close();
				MessageBox.Show(found.Name + " (" + found.Document + ")");
			}));
		}

		public void OnUnplug(IBiometricCaptureDevice device) { }
		public void OnBiometricFeatureDetected(IBiometricCaptureDevice device) { }
		public void OnBiometricFeatureLost(IBiometricCaptureDevice device) { }
		public void OnRequestUserRemoval(IBiometricCaptureDevice device) { }
		public void OnImageFrame(IBiometricCaptureDevice device, BiometricSample sample) { }
		public void OnAllDevicesEnumerated() { }
	}
}
