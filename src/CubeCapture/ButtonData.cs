/*
 * Wraps a WPF button together with a System.Drawing color, a name and a face label, and keeps the
 * button's background, text color, one-letter caption and tooltip in step with them. The
 * constructor must store face before it assigns Name, because the Name setter builds the tooltip
 * from face. Set and the Color setter repaint the button and then refresh the stored drawing
 * color.
 */
using System.Drawing;
using System.Windows.Controls;

namespace CubeCapture
{
    /// <summary>
    /// カメラ表示部のボタン
    /// </summary>
    public class ButtonData
    {
        public Button button { get; private set; }

        // System.Drawing.Colorの色
        public Color color { get; private set; }

        /// <summary>
        /// Converts between the stored drawing color and a WPF color through RGB only, so alpha is
        /// dropped both ways and the result is always opaque.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get => System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            set
            {
                SetColor(button, value);
                color = System.Drawing.Color.FromArgb(value.R, value.G, value.B);
            }
        }

        public string name { get; private set; }
        public string Name
        {
            get => name;
            set
            {
                name = value;
                // Only the first character becomes the caption, e.g. "Red" shows "R"; an empty
                // name makes Substring throw, and a null name fails on the same call.
                button.Content = name.Substring(0, 1);
                button.ToolTip = face + "\n(" + name + ")";
            }
        }
        public string face { get; private set; }

        /// <summary>
        /// カメラ画像ボタンのコンストラクタ
        /// </summary>
        public ButtonData(Button btn, Color col, string name, string face)
        {
            button = btn;
            color = col;
            this.face = face;
            // Must come after face is set, since the Name setter writes face into the tooltip.
            Name = name;
            SetColor(button, System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
        }
        /// <summary>
        /// ボタン色設定
        /// </summary>
        public void SetColor(Button btn, System.Windows.Media.Color color)
        {
            // The text color is derived by chooseTextColor from the same color that becomes the
            // background.
            btn.Foreground = new System.Windows.Media.SolidColorBrush(ControlLibrary.ColorCheck.chooseTextColor(color));
            btn.Background = new System.Windows.Media.SolidColorBrush(color);
        }
        /// <summary>
        /// カメラ画像のボタン色を変更
        /// </summary>
        /// <param name="color">色</param>
        public void Set(Color color, string name)
        {
            Color = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            Name = name;
        }
    }
}
