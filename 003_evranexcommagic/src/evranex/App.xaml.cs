using System;
using System.Windows;
using evranex.com.magic.config;
using evranex.com.magic.view;
using evranex.com.magic.vm;
using evranex.instancemanager;
using evranex.com.utils;
using SplashScreen = evranex.com.magic.view.SplashScreen;

namespace evranex
{
	public partial class App : Application
	{
		private MainView view;
		
		public static event EventHandler ReleaseEventsOnAppExit;
		
		
		void onStartUp(object sender, StartupEventArgs e)
		{
			// A second launch brings the running instance forward and shuts down before any view
			// is created.
			if(!SingleInstance.Start())
			{
				SingleInstance.ShowFirstInstance();
				this.Shutdown();
				return;
			}
			
			view = new MainView();
			view.DataContext = MainViewModel.Instance;	
			// When an upgrade is pending and the network is available, the view is not shown here.
			// It appears only when SplashScreen raises ShowViewEvent.
			if(!Config.AppUpgradeAvailable || !Network.IsAvailable)
				view.Show();
			
			SplashScreen.ShowViewEvent += OnShowView;
		}

		private void OnShowView(object sender, EventArgs e)
		{
			view.Show();
		}
		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if(ReleaseEventsOnAppExit!=null)
				ReleaseEventsOnAppExit(this, new EventArgs()); // It'll release all events created in the manager
			
			SplashScreen.ShowViewEvent -= OnShowView;
		}
	}
}
