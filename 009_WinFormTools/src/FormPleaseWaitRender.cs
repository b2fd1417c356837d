using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WinFormTools
{
	/// <summary>
	/// Implements the rendering of a please wait form in-line.
	/// </summary>
	internal class FormPleaseWaitRender
	{
		private const string MODULENAME = "FormPleaseWaitRender";

		private readonly int FRAME_SIZE;
		private readonly int FRAME_COUNT;

		private string m_sLabel;
		private readonly int m_padLabel;
		private readonly int m_padButton;
		private Font m_font;
		private Rectangle m_rcLabel;
		private Bitmap m_bmpFrames;
		private int m_iFrame;
		private Size m_szImage;
		private Rectangle m_rcImage;
		private Rectangle m_rcClient;
		private Size m_szButton;
		private Rectangle m_rcButton;
		#region --- public ---------------------------------------------------
		/// <summary>
		/// Ctor, saves the label, font and button size.
		/// </summary>
		/// <param name="label"></param>
		/// <param name="clientRect"></param>
		/// <param name="font"></param>
		/// <param name="buttonSize"></param>
		public FormPleaseWaitRender(string label, Rectangle clientRect, Font font, Size buttonSize = default(Size))
		{
			SizeF dpiF = WinApi.PrimaryDPIScaleFactor;
			m_rcClient = clientRect;
			m_sLabel = label;
			m_padLabel = WinApi.ScaleY(1, dpiF);
			m_padButton = WinApi.ScaleY(1, dpiF);
			m_font = font;
			m_rcLabel = default(Rectangle);
			//  heights are equal for all images
			int baseFrameHeight;
			using (Bitmap bmpBase = global::WinFormTools.Properties.Resources.Loading)
				baseFrameHeight = bmpBase.Height;
			if (dpiF.Width <= 1)
				m_bmpFrames = global::WinFormTools.Properties.Resources.Loading;
			else if (dpiF.Width <= 1.25)
				m_bmpFrames = global::WinFormTools.Properties.Resources.Loading125;
			else if (dpiF.Width <= 1.5)
				m_bmpFrames = global::WinFormTools.Properties.Resources.Loading150;
			else
				m_bmpFrames = global::WinFormTools.Properties.Resources.Loading200;
			m_iFrame = 0;
			//  heights are equal for all images
			FRAME_SIZE = m_bmpFrames.Height;
			FRAME_COUNT = m_bmpFrames.Width / FRAME_SIZE;
			m_szImage = new Size((int)Math.Round(baseFrameHeight * dpiF.Width), (int)Math.Round(baseFrameHeight * dpiF.Height));
			m_rcImage = default(Rectangle);
			m_szButton = buttonSize;
			m_rcButton = default(Rectangle);
		}

		/// <summary>
		/// Label font, setter resets the drawing rects.
		/// </summary>
		public Font Font
		{
			get { return m_font; }
			set
			{
				m_font = value;
				m_rcLabel = default(Rectangle);
			}
		}

		/// <summary>
		/// Client rectangle, setter resets the drawing rects.
		/// </summary>
		public Rectangle ClientRect
		{
			get { return m_rcClient; }
			set
			{
				m_rcClient = value;
				m_rcLabel = default(Rectangle);
				m_rcImage = default(Rectangle);
				m_rcButton = default(Rectangle);
			}
		}

		/// <summary>
		/// Image calculated rectangle.
		/// </summary>
		public Rectangle ImageRect { get { return m_rcImage; } }

		/// <summary>
		/// Button size, setter resets the drawing rects.
		/// </summary>
		public Size ButtonSize
		{
			get { return m_szButton; }
			set
			{
				m_szButton = value;
				m_rcLabel = default(Rectangle);
				m_rcImage = default(Rectangle);
				m_rcButton = default(Rectangle);
			}
		}

		/// <summary>
		/// Button calculated rectangle.
		/// </summary>
		public Rectangle ButtonRect { get { return m_rcButton; } }

		/// <summary>
		/// Next image.
		/// </summary>
		public void IncFrame()
		{
			m_iFrame = (m_iFrame + 1) % FRAME_COUNT;
		}

		/// <summary>
		/// Calculates all drawing rectangles.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="force"></param>
		public void CalcDrawRects(Graphics g, bool force = false)
		{
			try
			{
				bool hasbutton = !m_szButton.IsEmpty;
				if (force || m_rcLabel.IsEmpty || m_rcImage.IsEmpty || (hasbutton && m_rcButton.IsEmpty))
				{
					//  calc drawing rects
					m_rcLabel = new Rectangle(new Point(), TextRenderer.MeasureText(g, m_sLabel, m_font));
					m_rcImage = new Rectangle(new Point(), m_szImage);
					if (hasbutton)
						m_rcButton = new Rectangle(new Point(), m_szButton);
					//  center horizontically
					m_rcImage.Offset((m_rcClient.Width - m_rcImage.Width) >> 1, 0);
					m_rcLabel.Offset((m_rcClient.Width - m_rcLabel.Width) >> 1, 0);
					if (hasbutton)
						m_rcButton.Offset((m_rcClient.Width - m_rcButton.Width) >> 1, 0);
					//  calc total vertical space
					int all = m_rcImage.Height + m_padLabel + m_rcLabel.Height +
						(hasbutton ? m_padButton + m_rcButton.Height : 0);
					//  center vertically
					int origin = (m_rcClient.Height - all) >> 1;
					m_rcImage.Offset(0, origin);
					m_rcLabel.Offset(0, origin + m_rcImage.Height + m_padLabel);
					if (hasbutton)
						m_rcButton.Offset(0, origin + all - m_rcButton.Height);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Draws the form.
		/// </summary>
		/// <param name="g"></param>
		public void Draw(Graphics g)
		{
			try
			{
				CalcDrawRects(g);
				//  draw border
				ControlPaint.DrawBorder3D(g, m_rcClient, Border3DStyle.Raised);
				//  draw label
				TextRenderer.DrawText(g, m_sLabel, m_font, m_rcLabel,
					SystemColors.WindowText, TextFormatFlags.NoPrefix | TextFormatFlags.WordEllipsis);
				//  set interpolating
				InterpolationMode oldInterpolMode = g.InterpolationMode;
				g.InterpolationMode = m_rcImage.Width != FRAME_SIZE || m_rcImage.Height != FRAME_SIZE ?
					InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
				//  draw image
				g.DrawImage(m_bmpFrames, m_rcImage, m_iFrame * FRAME_SIZE, 0, FRAME_SIZE, FRAME_SIZE, GraphicsUnit.Pixel);
				//  restore interpolating
				g.InterpolationMode = oldInterpolMode;
			}
			catch (Exception)
			{
			}
		}

		#endregion --- public ---------------------------------------------------
	}
}
