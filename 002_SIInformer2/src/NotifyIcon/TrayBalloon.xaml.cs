using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using H.NotifyIcon;
using SIInformer2.Logic;
using SIInformer2.Utils;
using SIInformer2.Window;

namespace SIInformer2.NotifyIcon
{
	/// <summary>
	/// Interaction logic for TrayBalloon.xaml
	/// </summary>
	public partial class TrayBalloon
	{
		bool _isClosing;
		
		/// <summary>
		/// Конструктор
		/// </summary>
		private TrayBalloon()
		{
			InitializeComponent();
			// Lets OnBalloonClosing keep the popup open while the FadeOut storyboard runs.
			TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public TrayBalloon(AuthorList list) : this()
		{
			// Only the first four names are shown; tbplus always shows the total. Example: 6
			// authors give four names and "Всего авторов: 6". An empty list hides all four.
			if (list.Count > 0)
			{
				tb1.Text = list[0].Name;
			}
			else
			{
				tb1.Visibility = Visibility.Collapsed;
			}
			if (list.Count > 1)
			{
				tb2.Text = list[1].Name;
			}
			else
			{
				tb2.Visibility = Visibility.Collapsed;
			}
			if (list.Count > 2)
			{
				tb3.Text = list[2].Name;
			}
			else
			{
				tb3.Visibility = Visibility.Collapsed;
			}
			if (list.Count > 3)
			{
				tb4.Text = list[3].Name;
			}
			else
			{
				tb4.Visibility = Visibility.Collapsed;
			}
			tbplus.Text = "Всего авторов: {0}".Fmt(list.Count);
		}
		
		/// <summary>
		/// Начало закрытия всплывающего окна
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnBalloonClosing(object sender, RoutedEventArgs e)
		{
			e.Handled = true;	//suppresses the popup from being closed normally
			_isClosing = true;	//prevents popup resurrection
		}
		
		/// <summary>
		/// Событие входа мыши
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void GridMouseEnter(object sender, MouseEventArgs e)
		{
			if (_isClosing) return;				//stops popup resurrection
			TaskbarIcon ti = TaskbarIcon.GetParentTaskbarIcon(this);
			// Hovering restarts the auto-close countdown so the balloon stays while pointed at.
			ti.ResetBalloonCloseTimer();
		}
		
		/// <summary>
		/// Закрыть окно
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ImgCloseClick(object sender, RoutedEventArgs e)
		{
			TaskbarIcon ti = TaskbarIcon.GetParentTaskbarIcon(this);
			ti.CloseBalloon();
		}
		
		/// <summary>
		/// Событие после закрытия окна
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnFadeOutCompleted(object sender, EventArgs e)
		{
			// The balloon is hosted in a Popup; closing that ends the display after the fade.
			var pp = (Popup)Parent;
			pp.IsOpen = false;
		}
				
		/// <summary>
		/// Событие нажатия левой кнопки мыши
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void GridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// фикс закрытия при нажатии на кнопку закрыть
			if (e.OriginalSource == imgClose) return;
			// Clicking anywhere else opens the main window and closes the balloon. ImgCloseClick
			// ignores its arguments, so nulls are passed.
			MainWindow.GetInstance().ShowWindow();

			// Также закрываем это окно
			ImgCloseClick(null, null);
			e.Handled = true;
		}
	}
}
