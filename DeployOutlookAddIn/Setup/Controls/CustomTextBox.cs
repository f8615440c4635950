/*
 * A TextBox that marks bad input by tinting its background and showing a tooltip message, and
 * restores its colour when the error is cleared or the box is disabled or re-enabled. Every colour
 * change reads the three fields set by SetColors. Clicking or focusing the box clears a shown
 * error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Setup.Controls
{
    public partial class CustomTextBox : TextBox
    {
        /// <summary>
        /// Holds the tooltip from the latest ShowError; HideError only hides it, and it is disposed
        /// when the next ShowError replaces it.
        /// </summary>
        private ToolTip m_toolTip;

        private Color m_disabledColor;
        private Color m_wrongColor;
        private Color m_goodColor;

        public CustomTextBox()
        {
            InitializeComponent();
            // Arguments map to good, disabled and wrong in that order: a normal box uses the
            // window colour, a disabled one the default control colour, and an error pink.
            SetColors(
                SystemColors.Window, 
                Control.DefaultBackColor, 
                Color.Pink);
        }

        public void ShowError(string message)
        {
            BackColor = m_wrongColor;

            if (m_toolTip != null)
            {
                m_toolTip.Hide(this);
                m_toolTip.Dispose();
            }
            m_toolTip = new ToolTip();
            m_toolTip.ShowAlways = true;
            m_toolTip.Show(message, this);
        }

        public void HideError(bool changeColor)
        {
            if (changeColor)
            {
                BackColor = Enabled
                    ? m_goodColor
                    : m_disabledColor;
            }

            if (m_toolTip != null)
            {
                m_toolTip.Hide(this);
            }
        }

        public void HideError()
        {
            HideError(true);
        }

        public void SetColors(Color goodColor, Color disabledColor, Color wrongColor)
        {
            m_goodColor = goodColor;
            m_disabledColor = disabledColor;
            m_wrongColor = wrongColor;
        }

        public void Enable()
        {
            Enabled = true;
            BackColor = m_goodColor;
        }

        public void Disable()
        {
            // Enabled is cleared before HideError runs, so HideError also picks the disabled
            // colour.
            Enabled = false;
            BackColor = m_disabledColor;
            HideError();
        }

        protected override void OnClick(EventArgs e)
        {
            HideError();
            base.OnClick(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            HideError();
            base.OnGotFocus(e);
        }
    }
}
