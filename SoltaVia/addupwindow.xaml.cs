/*
 * Runs a window that adds or edits a person's record, with fingerprint enrollment per finger and a
 * photo taken from the first webcam. The constructor loads an existing person when one is passed,
 * which switches the window into update mode. Each finger rectangle opens an EnrollWindow, and
 * FinishEnroll stores the image and template, then paints that rectangle. Photo capture flips the
 * picture button between change and cancel handlers, shows a cropped live preview while
 * isCapturing is set, and keeps the cropped snapshot as the photo. On confirm, the code validates
 * the fields, checks for duplicate fingerprints and then updates or creates the database record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Demo_DataBase;

// AForge libraries (webcam)
using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Controls;
using System.Drawing;
using System.Drawing.Imaging;

namespace SoltaVia
{
	/// <summary>
	/// The values run from Left_Minimal = 0 to Right_Minimal = 9, and SetFingerToolTip matches on
	/// them as integer keys; Unknown is -1 and matches none of them.
	/// </summary>
	public enum FingerId
	{
		Unknown = -1,
		Left_Minimal,
        Left_Ring,
		Left_Middle,
		Left_Index,
		Left_Thumb,
        Right_Thumb,
        Right_Index,
		Right_Middle,
		Right_Ring,
        Right_Minimal
	}

	public partial class AddUpWindow : Window
	{
        /// <summary>
        /// Fraction of the frame height kept by the live preview crop; with hTrans, a 320x240 frame
        /// is cut to 150x200.
        /// </summary>
        private static double vTrans = 250.0/300;
        /// <summary>
        /// Fraction of the frame width kept by the live preview crop (150 of 320 pixels).
        /// </summary>
        private static double hTrans = 150.0/320;

        /// <summary>
        /// Fill used to mark a finger rectangle that has an enrolled image.
        /// </summary>
        private System.Windows.Media.Brush brush;
        public Person person;
        /// <summary>
        /// Set when an existing person was passed in, so that confirm updates instead of creating.
        /// </summary>
        private bool updateFlag;
        private BiometricCore bioCore;
        /// <summary>
        /// Templates keyed by (int)FingerId; in update mode this is the same dictionary object as
        /// person.fingersTpt.
        /// </summary>
        private Dictionary<int,byte[]> newTpt;

        //AForge webcam stuff
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoDevice;
        private VideoCapabilities[] videoCapabilities;
        private VideoCapabilities[] snapshotCapabilities;
        private VideoSourcePlayer srcPlayer;
        /// <summary>
        /// Gates videoDevice_Frame, so live frames only overwrite the picture while capture is
        /// active.
        /// </summary>
        private bool isCapturing;

		public AddUpWindow(Person _person = null)
		{
			this.InitializeComponent();

			BrushConverter bConv = new BrushConverter();
			brush = (System.Windows.Media.Brush)bConv.ConvertFrom("#FF76B46E"); // brushed green

			this.bioCore = BiometricCore.Initialize(this);
			DataBase.Initialize();

			person = new Person();
            newTpt = new Dictionary<int, byte[]>();

			// Update mode loads the stored record and data, paints the already enrolled fingers,
			// and locks the document field.
			if (_person != null)
			{
				person = _person;
				updateFlag = true;
				DataBase.ReadPerson(ref person);
				DataBase.ReadPersonData(ref person);
                // Enrolling later adds to or replaces the person's existing templates rather than
                // starting from an empty set.
                newTpt = person.fingersTpt;
				this.SetFingersToolTip();
				BitmapImage img = Util.ByteArray2Image(person.photo);
				if (img != null)
				{
					this.imgPerson.Source = img;
                    this.btChangePic.Content = "Change picture";
				}
                this.dpBirth.SelectedDate = _person.BirthDate;
				this.tbDoc.IsEnabled = false;
				this.btOk.IsEnabled = false;
                this.btOk.Background = new ImageBrush(Util.ByteArray2Image(Util.Drawing2ByteArray(Properties.Resources.button_confirm_disabled))) { Stretch = System.Windows.Media.Stretch.None };
				this.btSearch.Visibility = Visibility.Visible;
			}

			isCapturing = false;
		}
		
		private void clk_Cancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Checks run in order: at least one template, then a document text. Either failure shows a
		/// message and leaves the window open.
		/// </summary>
		private void clk_Confirm(object sender, RoutedEventArgs e)
		{
            this.person.fingersTpt = newTpt;

            if (this.person.fingersTpt == null || person.fingersTpt.Count <= 0)
			{
				MessageBox.Show(SoltaVia.Properties.Resources.VR_NULL_FINGERS);
                return;
			}

			if (tbDoc.Text == "")
			{
                MessageBox.Show(SoltaVia.Properties.Resources.VR_NULL_DOC);
				return;
			}

            // When no date is picked, the calendar's displayed date is stored instead of null.
            person.BirthDate = this.dpBirth.SelectedDate ?? this.dpBirth.DisplayDate;
			person.photo = Util.Image2ByteArray(imgPerson.Source as BitmapImage);
			// A null result, for example when the source is not a BitmapImage, falls back to the
			// no-photo bitmap so the record always carries a photo.
			if (person.photo == null)
			{
				person.photo = Util.Drawing2ByteArray(Properties.Resources.VR_NO_PHOTO);
			}

            person.fingersTpt = newTpt;
			if (updateFlag)
			{
				// Update path: a duplicate-finger result blocks the update and keeps the window
				// open.
				if (!this.bioCore.DuplicateFingers(person)) 
					DataBase.UpdatePerson(person);
                else
                {
                    MessageBox.Show(Properties.Resources.VR_DUPLICATE_FINGERS);
                    return;
                }
			}
			else
			{
				List<Person> personList = new List<Person>();
				DataBase.GetAll(ref personList);
                // Create path: a true result from IdentifyPerson against all stored persons or
                // from DuplicateFingers blocks creation. Because of &&, DuplicateFingers only runs
                // when identification returns false.
                if (!this.bioCore.IdentifyPerson(personList, person) &&
                    !this.bioCore.DuplicateFingers(person))
					DataBase.CreatePerson(person);
                else
                {
                    MessageBox.Show(Properties.Resources.VR_DUPLICATE_FINGERS);
                    return;
                }
			}

			this.Close();
		}

		/// <summary>
		/// Builds a fresh BiometricCore, shows its popup and sets the static state to 1.
		/// </summary>
		private void clk_Verify(object sender, RoutedEventArgs e)
		{
			bioCore = BiometricCore.Initialize(this);
			bioCore.popUp.Show();
			BiometricCore.state = 1;
		}

		private void clk_ChangePic(object sender, RoutedEventArgs e)
		{
			// Devices are enumerated and the player started only when no device list is held;
			// Disconnect clears the list so the next click does all of this again.
			if (videoDevices == null || videoDevices.Count == 0)
			{
				// enumerate video devices
				videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (videoDevices.Count != 0)
                {
				    // create video source
				    videoDevice = new VideoCaptureDevice(videoDevices[0].MonikerString);
				    // read supported frame sizes
				    this.EnumeratedSupportedFrameSizes(videoDevice);
                    btTakePic.IsEnabled = true;
                }
                else
                {
                    btTakePic.IsEnabled = false;
                }

				// Asks for 320x240 when the device lists that size, and otherwise keeps the device
				// default. Handlers are attached only when the matching capability list is
				// non-empty.
				if (videoDevice != null)
				{
					//Set defaut frame size to 320x240
					System.Drawing.Size frameSize = new System.Drawing.Size(320,240);

					if ((videoCapabilities != null) && (videoCapabilities.Length != 0))
					{
						int resIndex = -1;
                        for (int i = 0; i < videoCapabilities.Length; ++i)
                        {
                            if (videoCapabilities[i].FrameSize == frameSize)
                            {
                                resIndex = i;
                                break;
                            }
                        }

						if (resIndex != -1)
							videoDevice.DesiredFrameSize = videoCapabilities[resIndex].FrameSize;
						//Add handler for frame capture
						videoDevice.NewFrame += new NewFrameEventHandler(videoDevice_Frame);
					}

					if ((snapshotCapabilities != null) && (snapshotCapabilities.Length != 0))
					{
						int resIndex = -1;
                        for (int i = 0; i < snapshotCapabilities.Length; ++i)
                        {
                            if (snapshotCapabilities[i].FrameSize == frameSize)
                            {
                                resIndex = i;
                                break;
                            }
                        }
						videoDevice.ProvideSnapshots = true;
						if (resIndex != -1)
							videoDevice.DesiredSnapshotSize = snapshotCapabilities[resIndex].FrameSize;
						//Add handler for snapshot capture
						videoDevice.SnapshotFrame += new NewFrameEventHandler(videoDevice_SnapshotFrame);
					}

                    //Start video playback
					srcPlayer = new VideoSourcePlayer();
					srcPlayer.VideoSource = videoDevice;
					srcPlayer.Start();

				}
			}

            // The button is swapped from this handler to clk_CancelPic; removing with a new
            // delegate works because delegates with the same target and method compare equal.
            this.btTakePic.Visibility = Visibility.Visible;
			this.btChangePic.Content = "Cancel picture";            
			this.btChangePic.Background = new ImageBrush(Util.ByteArray2Image(Util.Drawing2ByteArray(Properties.Resources.capture_cancel))) { Stretch = System.Windows.Media.Stretch.None };
			this.btChangePic.Click -= new RoutedEventHandler(clk_ChangePic);
			this.btChangePic.Click += new RoutedEventHandler(clk_CancelPic);

			isCapturing = true;
		}

		private void clk_TakePic(object sender, RoutedEventArgs e)
		{
			// Only triggers when snapshots were enabled above. The result arrives asynchronously
			// in videoDevice_SnapshotFrame, not here.
			if (videoDevice != null && videoDevice.ProvideSnapshots)
			{
				this.btChangePic.Background = new ImageBrush(Util.ByteArray2Image(Util.Drawing2ByteArray(Properties.Resources.capture_change))) { Stretch = System.Windows.Media.Stretch.None };
				this.btTakePic.Visibility = Visibility.Hidden;
				this.videoDevice.SimulateTrigger();
			}
		}

		/// <summary>
		/// Maps the clicked rectangle's name to a FingerId; an unrecognised name gives Unknown and
		/// still opens the enrollment dialog, modally.
		/// </summary>
		private void clk_FingerRect(object sender, MouseButtonEventArgs e){
			FingerId id;
			System.Windows.Shapes.Rectangle clicked = (System.Windows.Shapes.Rectangle)sender;
			switch(clicked.Name){
                case "lMinimal":
                    id = FingerId.Left_Minimal;
                    break;
                case "lRing":
                    id = FingerId.Left_Ring;
                    break;
                case "lMiddle":
                    id = FingerId.Left_Middle;
                    break;
                case "lIndex":
                    id = FingerId.Left_Index;
                    break;
                case "lThumb":
                    id = FingerId.Left_Thumb;
                    break;
                case "rThumb":
                    id = FingerId.Right_Thumb;
                    break;
                case "rIndex":
                    id = FingerId.Right_Index;
                    break;
                case "rMiddle":
                    id = FingerId.Right_Middle;
                    break;
                case "rRing":
                    id = FingerId.Right_Ring;
                    break;
                case "rMinimal":
                    id = FingerId.Right_Minimal;
                    break;
				default:
					id = FingerId.Unknown;
					break;
			}
			EnrollWindow eWin = new EnrollWindow(this, id);
			eWin.ShowDialog();
		}

		private void AddUp_Loaded(object sender, RoutedEventArgs e)
		{
			// Set on Loaded, after the constructor may have replaced person with the stored
			// record, so the grid uses the final object.
			this.grAddUp.DataContext = person;
		}

		private void AddUp_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Disconnect();
		}

		private void SetFingersToolTip()
		{
			foreach (KeyValuePair<int, byte[]> pair in person.fingers)
			{
				SetFingerToolTip(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Returns before painting when the bytes don't convert to an image, so the rectangle stays
		/// unmarked. Indices outside 0..9, including -1, change nothing.
		/// </summary>
		private void SetFingerToolTip(int _index, byte[] _img)
		{
			System.Windows.Controls.Image img = new System.Windows.Controls.Image();
			img.Source = Util.ByteArray2Image(_img);
			if (img.Source == null)
			{
				return;
			}

			switch (_index)
			{
                case (int)FingerId.Left_Minimal:
					this.lMinimal.ToolTip = img;
					this.lMinimal.Fill = this.brush;
					break;
                case (int)FingerId.Left_Ring:
					this.lRing.ToolTip = img;
					this.lRing.Fill = this.brush;
					break;
                case (int)FingerId.Left_Middle:
					this.lMiddle.ToolTip = img;
					this.lMiddle.Fill = this.brush;
					break;
                case (int)FingerId.Left_Index:
					this.lIndex.ToolTip = img;
					this.lIndex.Fill = this.brush;
					break;
                case (int)FingerId.Left_Thumb:
					this.lThumb.ToolTip = img;
					this.lThumb.Fill = this.brush;
					break;
                case (int)FingerId.Right_Thumb:
					this.rThumb.ToolTip = img;
					this.rThumb.Fill = this.brush;
					break;
                case (int)FingerId.Right_Index:
					this.rIndex.ToolTip = img;
					this.rIndex.Fill = this.brush;
					break;
                case (int)FingerId.Right_Middle:
					this.rMiddle.ToolTip = img;
					this.rMiddle.Fill = this.brush;
					break;
                case (int)FingerId.Right_Ring:
					this.rRing.ToolTip = img;
					this.rRing.Fill = this.brush;
					break;
                case (int)FingerId.Right_Minimal:
					this.rMinimal.ToolTip = img;
					this.rMinimal.Fill = this.brush;
					break;
				
				default:
					break;
			}
		}

		/// <summary>
		/// Stores the finger image and template under the finger's integer id, then refreshes that
		/// rectangle.
		/// </summary>
		public void FinishEnroll(FingerId _id, byte[] _img, byte[] _tpt)
		{
			this.person.fingers[(int)_id] = _img;
            try
            {
                // Dictionary.Add throws when the key exists, and the catch then overwrites, so
                // re-enrolling a finger replaces its template.
                this.newTpt.Add((int)_id, _tpt);
            }
            catch (Exception)
            {
                this.newTpt[(int)_id] = _tpt;
            }
			this.SetFingerToolTip((int)_id, _img);
			return;
		}

		/// <summary>
		/// The wait cursor is restored in finally, even when reading the capabilities throws.
		/// </summary>
		private void EnumeratedSupportedFrameSizes( VideoCaptureDevice videoDevice )
		{
			this.Cursor = System.Windows.Input.Cursors.Wait;

			try
			{
				videoCapabilities = videoDevice.VideoCapabilities;
				snapshotCapabilities = videoDevice.SnapshotCapabilities;
			}
			finally
			{
				this.Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		/// <summary>
		/// Crops a fixed 150x200 region at (85,20), which for a 320x240 snapshot is the same region
		/// the live preview shows, then stores it as PNG-style encoded bytes in person.photo via
		/// ImageConverter.
		/// </summary>
		void videoDevice_SnapshotFrame(object sender, NewFrameEventArgs eventArgs)
		{
            // The clone is cropped and disposed here, separate from the device's frame.
            System.Drawing.Bitmap bit = (System.Drawing.Bitmap)eventArgs.Frame.Clone();

            Rectangle srcRect = new Rectangle(85, 20, 150, 200);
            Bitmap dstImage = new Bitmap(srcRect.Width, srcRect.Height);
            using (Graphics g = Graphics.FromImage(dstImage))
            {
                g.DrawImage(bit,
                    new Rectangle(0, 0, dstImage.Width, dstImage.Height),
                    srcRect,
                    GraphicsUnit.Pixel);
            }
            ImageConverter converter = new ImageConverter();
            this.person.photo = (byte[])converter.ConvertTo(dstImage, typeof(byte[]));
            bit.Dispose();
            dstImage.Dispose();


			// This handler may run off the UI thread, so control updates are posted to the
			// Dispatcher, which also swaps the button back to clk_ChangePic.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					this.imgPerson.Source = Util.ByteArray2Image(this.person.photo);
					this.btChangePic.Content = "Change picture";
					this.btChangePic.Click -= new RoutedEventHandler(clk_CancelPic);
					this.btChangePic.Click += new RoutedEventHandler(clk_ChangePic);
				})
			);
			// Cleared right away so later live frames no longer replace the shown snapshot.
			isCapturing = false;
		}

		/// <summary>
		/// Crops the centre of each frame by vTrans and hTrans. For 320x240, width = 150, height =
		/// 200, x = (320-150)/2 = 85 and y = (240-200)/2 = 20.
		/// </summary>
		void videoDevice_Frame(object sender, NewFrameEventArgs eventArgs)
		{
			if (isCapturing)
			{
				System.Drawing.Bitmap bit = (System.Drawing.Bitmap)eventArgs.Frame.Clone();
                
                int height = (int) (vTrans * bit.Height);
                int width = (int) (hTrans * bit.Width);

                Rectangle srcRect = new Rectangle(
                    (int) (bit.Width - hTrans * bit.Width) / 2,
                    (int) (bit.Height - vTrans * bit.Height) / 2,
                    width,
                    height);

                Bitmap dstImage = new Bitmap(srcRect.Width, srcRect.Height);
                using (Graphics g = Graphics.FromImage(dstImage))
                {
                    g.DrawImage(bit,
                        new Rectangle(0, 0, dstImage.Width, dstImage.Height),
                        srcRect,
                        GraphicsUnit.Pixel);
                }
                ImageConverter converter = new ImageConverter();
                var img = Util.ByteArray2Image((byte[])converter.ConvertTo(dstImage, typeof(byte[])));
                bit.Dispose();
                dstImage.Dispose();

				// The image is built here and only assigned on the UI thread through the
				// Dispatcher.
				this.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						this.imgPerson.Source = img;
					})
				);
			}
		}

		private void clk_CancelPic(object sender, RoutedEventArgs e)
		{
			// Restores the last stored photo, discarding the preview.
			this.imgPerson.Source = Util.ByteArray2Image(person.photo);
			isCapturing = false;
			this.Disconnect();
		}

		/// <summary>
		/// Detaches the frame handlers before stopping, then blocks in WaitForStop until the player
		/// ends. The buttons are reset even when nothing was playing.
		/// </summary>
		private void Disconnect()
		{
			if (this.srcPlayer != null
			    && this.srcPlayer.VideoSource != null)
			{
				if (this.videoDevice.ProvideSnapshots)
					this.videoDevice.SnapshotFrame -= new NewFrameEventHandler(this.videoDevice_SnapshotFrame);
				this.videoDevice.NewFrame -= new NewFrameEventHandler(this.videoDevice_Frame);
				this.srcPlayer.SignalToStop();
				this.srcPlayer.WaitForStop();
				this.srcPlayer.VideoSource = null;
				// The next change of picture enumerates the cameras again and restarts the player.
				this.videoDevices = null;
			}
			this.btTakePic.IsEnabled = false;
			this.btTakePic.Visibility = Visibility.Hidden;
            this.btChangePic.Background = new ImageBrush(Util.ByteArray2Image(Util.Drawing2ByteArray(Properties.Resources.capture_change))) { Stretch = System.Windows.Media.Stretch.None };
			this.btChangePic.Content = "Change picture";
			this.btChangePic.Click -= new RoutedEventHandler(clk_CancelPic);
			this.btChangePic.Click += new RoutedEventHandler(clk_ChangePic);
		}

	}
}
