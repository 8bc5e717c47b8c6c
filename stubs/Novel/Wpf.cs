// Stand-in for the workstation's WPF helpers (Novel.Common.Wpf): message box, view model base,
// commands and display converters.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Novel.Common.Wpf
{
    public static class MessageHelper
    {
        public static void Show(string message)
        {
            MessageBox.Show(message);
        }
    }
}

namespace Novel.Common.Wpf.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Novel.Common.Wpf.Commands
{
    public class RelayCommandEx : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommandEx(Action execute)
        {
            this.execute = parameter => execute();
        }

        public RelayCommandEx(Action<object> execute)
        {
            this.execute = execute;
        }

        public RelayCommandEx(Func<Task> execute)
        {
            this.execute = async parameter => await execute();
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return execute != null;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

namespace Novel.Common.Wpf.Converters
{
    /// <summary>
    /// 性别代码转显示文字；已转换的文字原样返回
    /// </summary>
    public static class SexConverter
    {
        public static string Convert(string sex)
        {
            switch (sex)
            {
                case "M": return "男";
                case "F": return "女";
                case "O": return "其他";
                default: return sex;
            }
        }
    }

    /// <summary>
    /// DICOM 年龄（如 045Y）转显示文字（45岁）；已转换的文字原样返回
    /// </summary>
    public static class AgeConverter
    {
        public static string Convert(string age)
        {
            if (string.IsNullOrEmpty(age) || age.Length < 2 || !int.TryParse(age.Substring(0, age.Length - 1), out int number))
            {
                return age;
            }
            switch (char.ToUpper(age[age.Length - 1]))
            {
                case 'Y': return number + "岁";
                case 'M': return number + "月";
                case 'W': return number + "周";
                case 'D': return number + "天";
                default: return age;
            }
        }
    }
}
