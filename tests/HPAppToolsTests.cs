/*
 * Checks OOVMessageBox and OOVButton on the shared UI thread of Ui. For the message box, a timer
 * is started before the modal Show. It waits for the visible box, can hand it to the test for
 * reading, and clicks a button so that Show returns. The button is painted into a bitmap in each
 * state, and one pixel is compared.
 */
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Xunit;

namespace Tests
{
    public class HPAppToolsTests
    {
        /// <summary>
        /// Subclass that calls the protected OnPaint and OnMouseEnter of OOVButton, so a test can
        /// paint and hover without a visible window.
        /// </summary>
        private class ButtonUnderTest : OOVButton
        {
            public Color PixelWhenPainted()
            {
                using (Bitmap bitmap = new Bitmap(Width, Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Paints straight into the bitmap through its graphics, and pixel (2, 2) is
                    // read as a sample of what was drawn for the current state.
                    OnPaint(new PaintEventArgs(graphics, ClientRectangle));
                    return bitmap.GetPixel(2, 2);
                }
            }

            public void Hover()
            {
                OnMouseEnter(System.EventArgs.Empty);
            }
        }

        /// <summary>Shows the box, lets inspect see it, clicks the button with the given text.</summary>
        private static DialogResult ShowAndClick(string message, OOVMessageBoxButtons buttons, string click, System.Action<Form> inspect = null)
        {
            // Set inside the UI-thread lambda and read after Ui.Run, which waits until that lambda
            // has finished.
            DialogResult result = DialogResult.None;
            Ui.Run(() =>
            {
                // The timer has to be running before Show, because Show is modal and blocks this
                // thread until a button closes the box. The timer keeps ticking in the box's
                // message loop.
                using (Ui.Every(() =>
                {
                    OOVMessageBox box = Ui.Open<OOVMessageBox>();
                    // Returning false keeps the timer ticking until the box is visible.
                    if (box == null)
                        return false;
                    if (inspect != null)
                        inspect(box);
                    // Buttons are found by name, which is btn followed by the buttons value and
                    // the text. For example, OkCancel with Cancel gives btnOkCancelCancel.
                    foreach (Control button in box.Controls.Find("btn" + buttons + click, true))
                        ((Button)button).PerformClick();
                    if (buttons == OOVMessageBoxButtons.Ok)
                        Ui.Find<Button>(box, "btnOk").PerformClick();
                    return true;
                }))
                {
                    // Returns only after one of the timer's clicks has closed the box.
                    result = OOVMessageBox.Show("Title", message, buttons, OOVMessageBoxImageType.Information);
                }
            });
            return result;
        }

        [Theory]
        [InlineData(OOVMessageBoxButtons.Ok, "", DialogResult.OK)]
        [InlineData(OOVMessageBoxButtons.OkCancel, "Cancel", DialogResult.Cancel)]
        [InlineData(OOVMessageBoxButtons.YesNo, "No", DialogResult.No)]
        [InlineData(OOVMessageBoxButtons.YesNo, "Yes", DialogResult.Yes)]
        public void MessageBoxReturnsTheResultOfItsButton(OOVMessageBoxButtons buttons, string click, DialogResult expected)
        {
            Assert.Equal(expected, ShowAndClick("Proceed?", buttons, click));
        }

        [Fact]
        public void MessageBoxGrowsForALongMultiLineMessage()
        {
            int shortHeight = 0, longHeight = 0;
            ShowAndClick("Short.", OOVMessageBoxButtons.Ok, "", box => shortHeight = box.Height);
            ShowAndClick("One\nTwo\nThree\nFour\nFive, a line long enough to wrap inside the message label of the box",
                OOVMessageBoxButtons.Ok, "", box => longHeight = box.Height);
            // Four line breaks and a fifth line long enough to wrap must make the box more than 40
            // pixels taller than the one-line message does.
            Assert.True(longHeight > shortHeight + 40, shortHeight + " -> " + longHeight);
        }

        [Fact]
        public void ButtonPaintsTheImageOfItsState()
        {
            Color normal = Color.Empty, disabled = Color.Empty, hover = Color.Empty;
            Ui.Run(() =>
            {
                using (ButtonUnderTest button = new ButtonUnderTest())
                {
                    // Disabled is set while the button is still hovered, so the disabled image
                    // must take precedence over the hover image.
                    normal = button.PixelWhenPainted();
                    button.Hover();
                    hover = button.PixelWhenPainted();
                    button.Enabled = false;
                    disabled = button.PixelWhenPainted();
                }
            });
            // Compared by ToArgb because Color equality also compares whether a color is named,
            // and a pixel read from a bitmap is not.
            Assert.Equal(Color.FromArgb(64, 64, 64).ToArgb(), normal.ToArgb());
            Assert.Equal(Color.FromArgb(96, 96, 96).ToArgb(), hover.ToArgb());
            Assert.Equal(Color.FromArgb(153, 153, 153).ToArgb(), disabled.ToArgb());
        }
    }
}
