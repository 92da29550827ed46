/*
 * Stand-in for Microsoft.WindowsMobile.Forms.SelectPictureDialog, the phone's picture picker:
 * Windows Forms' OpenFileDialog, filtered to pictures, does the work.
 */
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
    public class SelectPictureDialog : IDisposable
    {
        private OpenFileDialog m_Dialog;

        public SelectPictureDialog()
        {
            m_Dialog = new OpenFileDialog();
            m_Dialog.Filter = "Pictures (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files (*.*)|*.*";
        }

        public string FileName
        {
            get { return m_Dialog.FileName; }
        }

        public DialogResult ShowDialog()
        {
            return m_Dialog.ShowDialog();
        }

        public void Dispose()
        {
            m_Dialog.Dispose();
        }
    }
}
