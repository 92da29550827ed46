/*
 * Stand-in for OpenNETCF.Windows.Forms.Button2 and OpenNETCF.Drawing (ContentAlignment2, ColorTranslator)
 * of the OpenNETCF Smart Device Framework: a Windows Forms Button with an image alignment of its own type,
 * a back colour shown while pressed and a border style; the colour translator hands on to System.Drawing's.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
    public enum ContentAlignment2
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 4,
        MiddleLeft = 16,
        MiddleCenter = 32,
        MiddleRight = 64,
        BottomLeft = 256,
        BottomCenter = 512,
        BottomRight = 1024
    }

    public class ColorTranslator
    {
        public static Color FromHtml(string cHtml)
        {
            return System.Drawing.ColorTranslator.FromHtml(cHtml);
        }

        public static string ToHtml(Color color)
        {
            return System.Drawing.ColorTranslator.ToHtml(color);
        }
    }
}

namespace OpenNETCF.Windows.Forms
{
    public class Button2 : Button
    {
        private Color m_ActiveBackColor = SystemColors.ControlDark;
        private Color m_NormalBackColor;
        private BorderStyle m_BorderStyle = BorderStyle.None;

        public Color ActiveBackColor
        {
            get { return m_ActiveBackColor; }
            set { m_ActiveBackColor = value; }
        }

        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                FlatStyle = value == BorderStyle.None ? FlatStyle.Flat : FlatStyle.Standard;
            }
        }

        public new OpenNETCF.Drawing.ContentAlignment2 ImageAlign
        {
            get { return (OpenNETCF.Drawing.ContentAlignment2)base.ImageAlign; }
            set { base.ImageAlign = (ContentAlignment)value; }
        }

        public new OpenNETCF.Drawing.ContentAlignment2 TextAlign
        {
            get { return (OpenNETCF.Drawing.ContentAlignment2)base.TextAlign; }
            set { base.TextAlign = (ContentAlignment)value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_NormalBackColor = BackColor;
            BackColor = m_ActiveBackColor;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            BackColor = m_NormalBackColor;
            base.OnMouseUp(e);
        }
    }
}
