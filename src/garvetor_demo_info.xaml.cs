/*
 * A small panel that shows a position, speed, acceleration and deceleration. show, hide and
 * set_info only record the wanted state, and update applies it: it sets Visibility when it differs
 * and writes the four text boxes while the panel is visible and values have arrived. Nothing
 * changes on screen until update is called.
 */
using System.Windows;
using System.Windows.Controls;
namespace GARVETOR
{
    /// <summary>
    /// garvetor_demo_info.xaml 的交互逻辑
    /// </summary>
    public partial class garvetor_demo_info : UserControl
    {
        Visibility flagVisable = Visibility.Collapsed;
        /// <summary>
        /// 显示控件
        /// </summary>
        public void show()
        {
            flagVisable = Visibility.Visible;
        }
        /// <summary>
        /// 隐藏控件
        /// </summary>
        public void hide()
        {
            flagVisable = Visibility.Collapsed;
        }
        public garvetor_demo_info()
        {
            InitializeComponent();
        }
        int pos;
        float spd;
        float acc;
        float dec;
        bool flag = false;
        /// <summary>
        /// Stores the values and raises flag only when at least one of them differs from what is
        /// already stored.
        /// </summary>
        public void set_info(int pos, float spd, float acc, float dec)
        {
            if (pos != this.pos || spd != this.spd || acc != this.acc || dec != this.dec)
            {
                this.pos = pos;
                this.spd = spd;
                this.acc = acc;
                this.dec = dec;
                flag = true;
            }
        }

        public void update()
        {
            if (flagVisable != this.Visibility)
                this.Visibility = flagVisable;
            if(flagVisable == System.Windows.Visibility.Visible && flag)
            {
                // Position is written as an integer, and the three floats in fixed-point with the
                // culture's default number of decimals.
                demo_node_pos.Text = pos.ToString("d");
                demo_node_spd.Text = spd.ToString("f");
                demo_node_acc.Text = acc.ToString("f");
                demo_node_dec.Text = dec.ToString("f");
            }
        }
    }
}
