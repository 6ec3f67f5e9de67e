using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.Resources;
using System.ServiceProcess;
using System.Threading;
using Microsoft.AnalysisServices.AdomdClient;
using System.Windows.Forms;

namespace SetupHelper
{
	/// <summary>
	/// Makes installutil and setup custom actions pick up this class.
	/// </summary>
	[RunInstaller(true)]
	public class InstallerSupport : Installer 
	{
		#region Component Designer generated code
		private System.ComponentModel.IContainer components;

		public InstallerSupport()
		{
			InitializeComponent();
		}

		private void InstallerSupport_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			// Get server from command line
			if (Context.Parameters.ContainsKey("Server") == false)
				return;
			string server = Context.Parameters["Server"];
			// An empty or missing server silently skips registration and restart.
			if (server == null || server.Length == 0)
				return;
			server = server.Trim();

			// Register plugin, and restart 
			if (RegisterPlugin(server) == true)
				RestartService(server);
		}

		// Register plugin on the server
		private bool RegisterPlugin(string server)
		{
			AdomdConnection conn = new AdomdConnection();
			conn.ConnectionString = string.Format("Data Source={0}", server);
			try
			{
				// Open connection
				conn.Open();

				// Create command
				string cmdText = Resources.DeploymentScript;
				// The script resource must use only placeholders {0} and {1}; any other brace in
				// it makes Format throw, which is reported as a server error.
				string cmd = string.Format(cmdText, 
					"Caldeto_Support_Vector_Machine",
					"F9B1928C-53CC-11DC-92D2-51C855D89593");
				AdomdCommand command = new AdomdCommand();
				command.Connection = conn;
				command.CommandText = cmd;

				// Execute the command
				command.ExecuteNonQuery();

				// Close connection
				conn.Close();
			}
			catch (Exception ex)
			{
				// Display error message
				string message = string.Format(Resources.ServerError, server);
				// The exception text is appended so the manual-registration instructions show the
				// actual cause.
				string messageBoxText = Resources.ManualRegistration + "\r\n" + ex.Message;
				MessageBox.Show(messageBoxText, message);

				// Log error 
				Context.LogMessage(message);
				Context.LogMessage(ex.Message);

				// Close connection
				conn.Close();
			
				// Return false
				return false;
			}

			// Return true
			return true;
		}

		// Restart service
		private bool RestartService(string server)
		{
			try
			{
				string instanceName = string.Empty;
				string ssasName = "MSSQLServerOLAPService";

				// Get instance name from server name
				int pos = server.IndexOf('\\');
				// Only a backslash after the first character yields a named instance, e.g.
				// "HOST\\DM" targets service "MSOLAP$DM"; pos 0 or no backslash keeps the default
				// instance service.
				if (pos > 0)
				{
					instanceName = server.Substring(pos + 1);
					ssasName = string.Format("MSOLAP${0}", instanceName);
				}

				// Find service to stop
				ServiceController[] services = ServiceController.GetServices();
				foreach (ServiceController service in services)
				{
					// Case-insensitive match, since service names are compared as entered on the
					// command line.
					if (string.Compare(service.ServiceName, ssasName, true) == 0)
					{
						// Stop service (if it is running)
						if (service.Status == ServiceControllerStatus.Running)
						{
							service.Stop();
							// Fixed pause after Stop; the status is not re-checked before Start,
							// so a service still stopping after 5 s makes Start throw, which is
							// logged and answered with false.
							Thread.Sleep(5000);
						}

						// Start service
						service.Start();
					}
				}
			}
			catch (Exception ex)
			{
				// Log error 
				Context.LogMessage(ex.Message);

				// Return false
				return false;
			}

			// Return true
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.AfterInstall += new InstallEventHandler(this.InstallerSupport_AfterInstall);
		}
		#endregion
	}
}
