/*
 * Installs a license from a key or license text, shows the outcome, and keeps the installed
 * license in vrlic.lic. The constructor fills the text box from its argument, or from the file
 * when the argument is empty, and runs Licensing at once. The button reruns Licensing on the box's
 * current text. Both callers map its status code to the same three messages.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Dratavex.Biometric
{
	internal class LicensingForm : Form
	{
		private IContainer components;

		internal Button Button1;

		internal Label Label1;

		internal TextBox TextBox1;

		private Label label2;

		private bool _licensed;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Button1 = new Button();
			Label1 = new Label();
			TextBox1 = new TextBox();
			label2 = new Label();
			SuspendLayout();
			Button1.Location = new Point(173, 51);
			Button1.Name = "Button1";
			Button1.Size = new Size(75, 23);
			Button1.TabIndex = 20;
			Button1.Text = "Licenciar";
			Button1.UseVisualStyleBackColor = true;
			Button1.Click += Button1_Click;
			Label1.AutoSize =true;
			Label1.Location = new Point(12, 9);
			Label1.Name = "Label1";
			Label1.Size = new Size(157, 13);
			Label1.TabIndex = 19;
			Label1.Text = "Chave da Licença OU Licença:";
			TextBox1.Location = new Point(12, 25);
			TextBox1.Name = "TextBox1";
			TextBox1.Size = new Size(236, 20);
			TextBox1.TabIndex = 18;
			label2.AutoSize =true;
			label2.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			label2.Location = new Point(12, 106);
			label2.Name = "label2";
			label2.Size = new Size(241, 25);
			label2.TabIndex = 21;
			label2.Text = "licenciado com sucesso";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(284, 262);
			Controls.Add(label2);
			Controls.Add(Button1);
			Controls.Add(Label1);
			Controls.Add(TextBox1);
			base.Name = "LicensingForm";
			Text = "Licenciamento";
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Construction itself runs an install, so creating the form can rewrite vrlic.lic in the
		/// current working directory.
		/// </summary>
		public LicensingForm(string lic="")
		{
			InitializeComponent();
			_licensed = false;
			TextBox1.Text = lic;
			label2.Text = "";
			if (TextBox1.Text == "")
			{
				TextBox1.Text = readLicenseFromFile();
			}
			int licensingResult = this.Licensing(TextBox1.Text);
			switch (licensingResult)
			{
				case 0:
					label2.Text = "Licenciado com sucesso";
					break;
				case 1:
					label2.Text = "Erro ao tentar gravar o arquivo";
					break;
				default:
					label2.Text = "Falhar ao Licenciar";
					break;
			}
		}

		private void Button1_Click(object sender, EventArgs e)
		{
			int licensingResult = this.Licensing(TextBox1.Text);
			switch (licensingResult)
			{
				case 0:
					label2.Text = "Licenciado com sucesso";
					break;
				case 1:
					label2.Text = "Erro ao tentar gravar o arquivo";
					break;
				default:
					label2.Text = "Falhar ao Licenciar";
					break;
			}
		}

	public	bool Licensed()
		{
			return _licensed;
		}

	/// <summary>
	/// Returns 0 on success, 1 when vrlic.lic cannot be created or written, and -1 when
	/// InstallLicense throws. An empty result from InstallLicense skips the write, leaves _licensed
	/// as it was, and still yields 0. _licensed is set before the write, so a result of 1 leaves it
	/// true.
	/// </summary>
	public	int Licensing(string keyOrLic)
		{
			int result;
			try
			{
				string obj = DratavexLicense.InstallLicense(keyOrLic);
				if (obj != "")
				{
					TextBox1.Text = obj;
					_licensed = true;
					FileStream fileStream;
					try
					{
						// FileMode.Create truncates an existing file, and the relative name
						// resolves against the current working directory.
						fileStream = new FileStream("vrlic.lic", FileMode.Create);
					}
					catch (Exception)
					{
						result = 1;
						return result;
					}
					try
					{
						BinaryFormatter binaryFormatter = new BinaryFormatter();
						binaryFormatter.Serialize(fileStream, obj);
						fileStream.Close();
					}
					catch (Exception)
					{
						result = 1;
						return result;
					}
				}
			}
			catch (Exception)
			{
				result = -1;
				return result;
			}
			result = 0;
			return result;
		}

		/// <summary>
		/// Any failure to open or read the file yields an empty string, which the constructor then
		/// passes to Licensing.
		/// </summary>
		private string readLicenseFromFile(string fileName = "")
		{
			string result;
			if (fileName == "")
			{
				fileName = "vrlic.lic";
			}
			FileStream fileStream;
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			// The binder throws for any type it is asked to resolve, so such a read fails into the
			// catch below and returns an empty string.
			binaryFormatter.Binder = new StringOnlyBinder();
			try
			{
				fileStream = new FileStream(fileName, FileMode.Open);
			}
			catch (Exception)
			{
				result = "";
				return result;
			}
			try
			{
				object obj = binaryFormatter.Deserialize(fileStream);
				if (obj is string)
				{
					string text = (string)obj;
					fileStream.Close();
					result = text;
				}
				else
				{
					result = "";
				}
			}
			catch (Exception)
			{
				fileStream.Close();
				result = "";
			}
			return result;
		}

		private sealed class StringOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				throw new SerializationException("Unexpected type in license file: " + typeName);
			}
		}
	}
}
