using System;
using System.Windows;
using System.Windows.Controls;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// 穿墙开洞: the user chooses one of the six actions and confirms (确定), or opens the settings
    /// (设置); 取消 or closing the window gives false.
    /// </summary>
    public partial class RmeOpeningUserWnd : Window
    {
        public RmeOpeningUserWnd()
        {
            this.InitializeComponent();
        }

        public bool ShowSetup { get; private set; }

        public RmeOpeningInWallUserExecuteType UserSelectedExecuteType { get; private set; }

        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            this.ShowSetup = true;
            this.DialogResult = true;
        }

        /// <summary>The radio buttons stand in the order of the action values, after UnKnown.</summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            RadioButton[] actions = { this.radioCreateAll, this.radioCreateActiveView, this.radioCreateSelectedWall,
                this.radioCreateSelectedMEPCurve, this.radioDeleteAll, this.radioDeleteActiveView };
            this.UserSelectedExecuteType = (RmeOpeningInWallUserExecuteType)(Array.FindIndex(actions, r => r.IsChecked == true) + 1);
            this.DialogResult = true;
        }
    }
}
