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
		private SplashScreen splashScreen;
		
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
			// GeckoFx is started once, after MainViewModel has read Config.xml and before the
			// views create their browsers (on Loaded, once the window is shown).
			Gecko.Xpcom.Initialize(Config.XULRunnerPath);
			
			SplashScreen.ShowViewEvent += OnShowView;
			// When an upgrade is pending and the network is available, the view is not shown here.
			// The splash screen runs the upgrade check, and the view appears only when it raises
			// ShowViewEvent.
			if(!Config.AppUpgradeAvailable || !Network.IsAvailable)
				view.Show();
			else
			{
				splashScreen = new SplashScreen();
				splashScreen.ShowWindow();
			}
		}

		private void OnShowView(object sender, EventArgs e)
		{
			view.Show();
			// ShowViewEvent can come twice (a declined upgrade); the splash is closed once.
			if(splashScreen != null)
			{
				splashScreen.AllowClosing(true);
				splashScreen.Close();
				splashScreen = null;
			}
		}
		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if(ReleaseEventsOnAppExit!=null)
				ReleaseEventsOnAppExit(this, new EventArgs()); // It'll release all events created in the manager
			
			SplashScreen.ShowViewEvent -= OnShowView;
		}
	}
}
