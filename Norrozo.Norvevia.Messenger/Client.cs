/*
 * Keeps one messenger connection alive for the app, aimed at either the primary or the backup
 * server address. ConnectAsync creates the web API client and runs a background login: a version
 * probe, then registration when a setup code is pending, then login and the hub connection. The
 * completion handler then does one of three things: it asks the user about an invalid server
 * certificate, retries while the reconnect flag is set, or starts polling server information and
 * notifications and uploads the push token. Both polls use one-shot timers that are restarted by
 * hand, and their next-run times are saved so that resuming the app can reschedule them. Sleep
 * stops the polling, while regained network access or resume starts a new login.
 */
using Plugin.LocalNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data;
using Norrozo.Norvevia.Common.Data.WebApiModel;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.Messenger.Helper;
using Norrozo.Norvevia.Messenger.Resources;
using Norrozo.Norvevia.WebApi.Messenger;
using Norrozo.Norvevia.WebApi.Messenger.Client;
using Norrozo.Norvevia.WebApi.Messenger.Entities;
using Norrozo.Norvevia.WebApi.Messenger.Services;
using Norrozo.Common.AspNet.Client;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger
{
	public class Client : IDisposable
	{
		private bool disposed;
		/// <summary>
		/// One-shot timer (AutoReset false) that is restarted after each successful refresh, so a
		/// failed refresh ends the polling until login starts it again.
		/// </summary>
		private readonly System.Timers.Timer serverInformationTimer;
		/// <summary>
		/// UTC time of the next planned server information refresh, which OnAppOnResume reads to
		/// work out how much of the wait is left.
		/// </summary>
		private DateTime serverInformationTimerNextExecution;
		private readonly double serverInformationTimerInterval = 60000d;
		private readonly System.Timers.Timer refreshNotificationsTimer;
		/// <summary>
		/// UTC time of the next planned notification poll, used by OnAppOnResume in the same way as
		/// the server information time.
		/// </summary>
		private DateTime refreshNotificationsTimerNextExecution;
		private readonly double refreshNotificationsTimerInterval = 300000d;

		private readonly IClientInfo clientInfo;
		private BackgroundWorker loginWorker;
		private List<NotificationModel> notificationModels;

		public EventHandler NotificationsChanged;
		public EventHandler ServerRedundancyChanged;

		/// <summary>
		/// Set by the login worker when a failed attempt should be retried. The completion handler
		/// then calls ConnectAsync again, and the next DoWork waits 5 seconds first.
		/// </summary>
		private bool reconnect;

		public enum ConnectionState
		{
			NotConnected,
			Connected,
			LoggedIn
		}

		public delegate void ConnectedStateChangedHandler(object sender, ConnectionState connectionState);
		public event ConnectedStateChangedHandler ConnectedStateChanged;
		/// <summary>
		/// Raises nothing unless there is a server address and either an authorization key or a
		/// pending setup code of 100000 or more, which is the same test ConnectAsync uses before it
		/// tries to log in.
		/// </summary>
		protected void RaiseConnectedStateChanged(ConnectionState connectionState)
		{
			if (string.IsNullOrEmpty(MessengerClient?.BaseAddress) ||
				(string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey) && PreferencesHelper.SetupCode < 100000))
			{
				return;
			}

			ConnectedStateChanged?.Invoke(this, connectionState);
		}

		public bool IsBackupMessengerClient { get; private set; }

		public Client(bool isBackupMessengerClient = false)
		{
			IsBackupMessengerClient = isBackupMessengerClient;

			MessagingCenter.Subscribe<Object>(this, "AppOnSleep", OnAppOnSleep);
			MessagingCenter.Subscribe<Object>(this, "AppOnResume", OnAppOnResume);

			// The first server information refresh waits 15 000 ms. After that,
			// ServerInformationTimer_Elapsed sets the interval to 60 000 ms, so refreshes come at
			// 15 s, 75 s, 135 s and so on while each one succeeds.
			serverInformationTimer = new System.Timers.Timer(15000d);
			serverInformationTimer.AutoReset = false;
			serverInformationTimer.Elapsed += ServerInformationTimer_Elapsed;

			refreshNotificationsTimer = new System.Timers.Timer(refreshNotificationsTimerInterval);
			refreshNotificationsTimer.AutoReset = false;
			refreshNotificationsTimer.Elapsed += RefreshNotificationsTimer_Elapsed;

			// A new IClientInfo instance is fetched, and its version is saved to preferences when
			// the client is built.
			clientInfo = DependencyService.Get<IClientInfo>(DependencyFetchTarget.NewInstance);
			PreferencesHelper.Version = clientInfo.Version;

			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

			// Stays true until the first login attempt without certificate errors completes, and
			// OnAppOnResume sets it back to true when it has to log in again.
			IsFirstLoginAttempt = true;
		}

		public MessengerClient MessengerClient { get; private set; }

		public bool IsLoggedIn => MessengerClient?.IsLoggedIn ?? false;

		public bool IsFirstLoginAttempt { get; private set; }

		public ServerInformation ServerInformation { get; private set; }

		public ServerRedundancyState ServerRedundancyState { get; private set; }

		/// <summary>
		/// Returns null until the first notification fetch succeeds.
		/// </summary>
		public ReadOnlyCollection<NotificationModel> NotificationModels => notificationModels?.AsReadOnly();

		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		/// <summary>
		/// The new token becomes the stored token. It is sent to the server straight away only
		/// while logged in; otherwise TokenCheck runs after the next successful login.
		/// </summary>
		public void OnTokenChanged(string newToken)
		{
			PreferencesHelper.RefreshedToken = newToken;

			if (PreferencesHelper.Token != PreferencesHelper.RefreshedToken)
			{
				PreferencesHelper.Token = PreferencesHelper.RefreshedToken;
			}

			if (IsLoggedIn)
			{
				TokenCheck();
			}
		}

		/// <summary>
		/// Uploads the token only when it differs from the last token the server accepted.
		/// ServerStoredToken changes only when PutFirebaseToken returns without throwing, so a
		/// failed upload is tried again on a later check.
		/// </summary>
		private void TokenCheck()
		{
			if (string.IsNullOrEmpty(PreferencesHelper.Token))
			{
				MessagingCenter.Send<Object, String>(this, "debugDialog", "No token available");
				return;
			}

			if (PreferencesHelper.Token != PreferencesHelper.ServerStoredToken)
			{
				MessagingCenter.Send<Object, String>(this, "debugDialog", "Sending token to server...");

				try
				{
					MessengerClient.PutFirebaseToken(new FirebaseTokenModel
					{
						Token = PreferencesHelper.Token
					});
					PreferencesHelper.ServerStoredToken = PreferencesHelper.Token;
				}
				catch
				{
					MessengerHelper.ShowMessage(Resource.MessageSendFirebaseTokenFailed, false);
				}
			}
		}

		/// <summary>
		/// A failed refresh leaves the timer stopped; the exception path of
		/// RefreshServerInformations reconnects instead.
		/// </summary>
		private void ServerInformationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (RefreshServerInformations())
			{
				serverInformationTimerNextExecution = DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, (int)serverInformationTimerInterval);
				serverInformationTimer.Interval = serverInformationTimerInterval;
				serverInformationTimer.Start();
			}
		}

		/// <summary>
		/// Picks the server address from preferences by the backup flag and wires the client's
		/// change events to this instance.
		/// </summary>
		private void CreateMessengerClient()
		{
			var url = IsBackupMessengerClient ? PreferencesHelper.BackupServerAddress : PreferencesHelper.PrimaryServerAddress;
			MessengerClient = new MessengerClient(url);
			MessengerClient.NotificationChanged += MessengerClient_NotificationChanged;
			MessengerClient.ServerRedundancyChanged += MessengerClient_ServerRedundancyChanged;
		}

		private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			// Logs in again when network access returns, unless the app is already logged in or
			// asleep.
			if (e.NetworkAccess != NetworkAccess.None && !IsLoggedIn && !Core.Instance.AppIsOnSleep)
			{
				ConnectAsync();
			}
		}

		/// <summary>
		/// Does nothing without a server address or credentials. The worker is created once and
		/// reused, and a call made while it is still busy is ignored rather than queued.
		/// </summary>
		public void ConnectAsync()
		{
			if (MessengerClient == null)
			{
				CreateMessengerClient();
			}

			if (string.IsNullOrEmpty(MessengerClient.BaseAddress) ||
				(string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey) && PreferencesHelper.SetupCode < 100000))
			{
				return;
			}

			if (loginWorker == null)
			{
				loginWorker = new BackgroundWorker();
				loginWorker.DoWork += LoginWorker_DoWork;
				loginWorker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;
			}

			if (!loginWorker.IsBusy)
			{
				loginWorker.RunWorkerAsync();
			}
		}

		private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var processedSetupCode = false;

			try
			{
				// First phase: a version probe. A probe that fails sets reconnect, unless the app
				// is asleep or the failure was an SSL error, which the completion handler turns
				// into a certificate question instead.
				if (string.IsNullOrEmpty(MessengerClient.BaseAddress) || Core.Instance.AppIsOnSleep)
				{
					reconnect = false;
					return;
				}

				if (reconnect)
				{
					Thread.Sleep(5000);
				}

				if (Connectivity.NetworkAccess == NetworkAccess.None)
				{
					return;
				}

				// The accepted certificate hashes are copied in from preferences on every attempt,
				// so a thumbprint accepted in the certificate dialog takes effect on the retry.
				MessengerClient.AcceptedServerCertificateHashes.Clear();

				foreach (var aceptedHash in PreferencesHelper.AcceptedServerCertificateHashes)
				{
					MessengerClient.AcceptedServerCertificateHashes.Add(aceptedHash);
				}

				if (!MessengerClient.BaseAddress.StartsWith("http://") && !MessengerClient.BaseAddress.StartsWith("https://"))
				{
					MessengerHelper.ShowMessage(Resource.ServerAddressIncorrect, false);
					reconnect = false;
					return;
				}

				var sw = new Stopwatch();
				sw.Start();
				MessengerClient.GetVersion();
				sw.Stop();
				MessengerHelper.ShowMessage($"GetVersion completed in {sw.ElapsedMilliseconds} ms.", true);
			}
			catch (Exception ex)
			{
				if (MessengerClient.HasSslErrors)
				{
					reconnect = false;
					return;
				}

				if (ex.InnerException is SimpleHttpResponseException innerHttpException)
				{
					if (innerHttpException.StatusCode == HttpStatusCode.NotFound)
					{
						MessengerHelper.ShowMessage(Resource.HttpResponseNotFound, false);
					}
					else
					{
						MessengerHelper.ShowMessage(string.Format(Resource.HttpResponseError, (int)innerHttpException.StatusCode, 
							innerHttpException.StatusCode.ToString()), false);
					}
				}

				// A failure without SSL errors is retried while the app is awake, for example when
				// the server cannot be reached.
				reconnect = !Core.Instance.AppIsOnSleep;
				return;
			}

			try
			{
				// Second phase: registration with a setup code of 100000 or more. On success, the
				// code is cleared, the key is stored and ServerStoredToken is reset so that the
				// push token is uploaded again after login. An exception here is swallowed, and
				// login still runs with the stored key.
				if (PreferencesHelper.SetupCode >= 100000)
				{
					var registerResult = MessengerClient.Register(new SetupCodeModel
					{
						MessengerClientType = Device.RuntimePlatform == Device.iOS ? MessengerClientType.iOS : MessengerClientType.Android,
						SetupCode = PreferencesHelper.SetupCode
					});

					if (!string.IsNullOrEmpty(registerResult.AuthorizationKey))
					{
						PreferencesHelper.SetupCode = 0;
						PreferencesHelper.AuthorizationKey = registerResult.AuthorizationKey;
						PreferencesHelper.ServerStoredToken = null;
						Device.BeginInvokeOnMainThread(Core.Instance.GetViewModel<ViewModel.SettingsPageViewModel>().RefreshAfterRegister);
						processedSetupCode = true;
					}
					else
					{
						if (registerResult.Message?.Key == "UnknownSetupCode")
						{
							MessengerHelper.ShowMessage(Resource.SetupCodeUnknownMessage, false);
						}
						else
						{
							MessengerHelper.ShowMessage(string.Format(Resource.SetupCodeFailedMessage, registerResult.Message?.Description), false);
						}

						// A server that rejects the setup code ends the attempt without a retry or
						// a login.
						reconnect = false;
						return;
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				// Third phase: login with the stored authorization key. A failure here shows a
				// message and is not retried.
				var authorizationKeyModel = new AuthorizationKeyModel()
				{
					AuthorizationKey = PreferencesHelper.AuthorizationKey
				};

				var sw = new Stopwatch();
				sw.Start();
				e.Result = MessengerClient.Login(authorizationKeyModel);
				sw.Stop();
				MessengerHelper.ShowMessage($"Login completed in {sw.ElapsedMilliseconds} ms.", true);
				reconnect = false;

				// Live changes come over the hub; a hub that can't connect leaves the login standing.
				try
				{
					MessengerClient.Connect2SignalRHub();
				}
				catch (Exception)
				{
				}

				// The device UI language is sent only after a registration in this same attempt,
				// not on later logins.
				if (processedSetupCode)
				{
					sw.Restart();
					var lm = new LanguageModel
					{
						TwoLetterIsoLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
					};
					MessengerClient.PutLanguage(lm);
					sw.Stop();
					MessengerHelper.ShowMessage("Put language " + lm.TwoLetterIsoLanguage + " " + 
						$"completed in {sw.ElapsedMilliseconds} ms.", true);
				}
			}
			catch (Exception)
			{
				reconnect = false;
				MessengerHelper.ShowMessage(Resource.LoginRequestFailedMessage, false);
			}
		}

		private void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (MessengerClient == null)
			{
				return;
			}

			// The certificate dialog runs on the main thread. Answering yes stores the thumbprint
			// and starts a fresh login; answering no leaves the client disconnected.
			if (MessengerClient.HasSslErrors)
			{
				var certificate = MessengerClient.ServerCertificate;

				Device.BeginInvokeOnMainThread(async () =>
				{
					var dialogResult = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
						Resource.CertificateDialogQuestion,
						string.Format(Resource.AcceptInvalidServerCertificateQuestion,
							MessengerClient.BaseAddress,
							certificate.IssuedTo,
							certificate.IssuedBy,
							certificate.ExpirationDate,
							certificate.ThumbPrint),
						Resource.Yes,
						Resource.No);

					if (dialogResult)
					{
						PreferencesHelper.AddAcceptedServerCertificateHash(certificate.ThumbPrint);
						reconnect = false;
						ConnectAsync();
					}
				});
			}
			else
			{
				IsFirstLoginAttempt = false;

				// Reports LoggedIn or NotConnected from the client's own login state, not from the
				// worker result.
				RaiseConnectedStateChanged(MessengerClient?.IsLoggedIn ?? false ? ConnectionState.LoggedIn : ConnectionState.NotConnected);

				if (reconnect)
				{
					MessengerHelper.ShowMessage(Resource.MessageNorveviaServerConnectFailed, false);
					ConnectAsync();
				}
				else if (MessengerClient.IsLoggedIn)
				{
					// Once logged in, the first server information refresh runs at once, and the
					// timer continues from its current interval, 15 000 ms the first time.
					if (RefreshServerInformations())
					{
						serverInformationTimerNextExecution = DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, (int)serverInformationTimerInterval);
						serverInformationTimer.Start();
					}

					RefreshNotificationsAsync();
					TokenCheck();
				}
			}
		}

		/// <summary>
		/// Stops server information polling, optionally logs out and drops the client, so the next
		/// ConnectAsync builds a new one. The method returns true only when Logout ran and returned
		/// true; a Logout that throws gives false.
		/// </summary>
		public bool Disconnect(bool processLogout = true)
		{
			bool success = false;

			serverInformationTimer.Stop();

			if (processLogout)
			{
				try
				{
					success = MessengerClient?.Logout() ?? false;
				}
				catch
				{
				}
			}

			reconnect = false;
			MessengerClient = null;
			RaiseConnectedStateChanged(ConnectionState.NotConnected);
			return success;
		}

		/// <summary>
		/// Returns true only when the server reports success. The redundancy state is copied only
		/// in multi-server mode and only when it differs from the current one. An exception drops
		/// the client without logging out and starts a new login.
		/// </summary>
		private bool RefreshServerInformations()
		{
			try
			{

				var sw = new Stopwatch();
				sw.Start();
				var serverInformationResult = MessengerClient.GetServerInformation();
				if (serverInformationResult.Success)
				{
					ServerInformation = serverInformationResult.ServerInformation;
					sw.Stop();
					MessengerHelper.ShowMessage($"GetServerInformation completed in {sw.ElapsedMilliseconds} ms.", true);

					if (MessengerHelper.IsMultiServerMode && ServerRedundancyState != ServerInformation.ServerRedundancyState)
					{
						ServerRedundancyState = ServerInformation.ServerRedundancyState;
					}

					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				Disconnect(false);
				ConnectAsync();
				return false;
			}
		}

		private void MessengerClient_NotificationChanged(object sender)
		{
			RefreshNotificationsAsync();
		}

		private void RefreshNotificationsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			RefreshNotificationsAsync();
		}

		/// <summary>
		/// Fetches on a worker thread. The whole chain of inner exceptions is searched, and if the
		/// first SimpleHttpResponseException in it is a 400 Bad Request, the client reconnects. A
		/// failed fetch returns null and keeps the previous list, yet the five-minute timer is
		/// still restarted. If MessengerClient is null, the outer catch ends the call without
		/// restarting the timer.
		/// </summary>
		private async void RefreshNotificationsAsync()
		{
			try
			{
				if (!MessengerClient.IsLoggedIn)
				{
					return;
				}

				var models = await Task.Run(() =>
				{
					try
					{
						return MessengerClient.GetNotifications();
					}
					catch (Exception ex)
					{
						List<Exception> exceptions = new List<Exception>() { ex };
						var inner = ex.InnerException;
						while (inner != null)
						{
							exceptions.Add(inner);
							inner = inner.InnerException;
						}

						if (exceptions.FirstOrDefault(x => x is SimpleHttpResponseException) != null)
						{
							if ((exceptions.FirstOrDefault(x => x is SimpleHttpResponseException) as SimpleHttpResponseException).StatusCode == HttpStatusCode.BadRequest)
							{
								Disconnect(false);
								ConnectAsync();
							}
						}
					}

					return null;
				});

				if (models != null)
				{
					notificationModels = models;
					NotificationsChanged?.Invoke(this, new EventArgs());
				}

				refreshNotificationsTimer.Interval = refreshNotificationsTimerInterval;
				refreshNotificationsTimer.Start();
				refreshNotificationsTimerNextExecution = DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, (int)refreshNotificationsTimerInterval);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The stop and start around the refresh restart the countdown from its current interval,
		/// so the next regular poll is a full interval after this one. Subscribers of
		/// ServerRedundancyChanged hear of the change, and the notifications are looked at again
		/// under the server's new role.
		/// </summary>
		private void MessengerClient_ServerRedundancyChanged(object sender)
		{
			// immediately refresh server infos when the redundancy state has been changed on a server
			serverInformationTimer.Stop();
			RefreshServerInformations();
			serverInformationTimer.Start();
			ServerRedundancyChanged?.Invoke(this, new EventArgs());
			// Unlike the event above, this one passes along the messenger client's sender rather
			// than this instance.
			NotificationsChanged?.Invoke(sender, new EventArgs());
		}

		/// <summary>
		/// Stops both polls and cancels a pending retry. The saved next-run times are kept so that
		/// resume can pick them up again.
		/// </summary>
		private void OnAppOnSleep(object obj)
		{
			reconnect = false;
			serverInformationTimer.Stop();
			refreshNotificationsTimer.Stop();
		}

		/// <summary>
		/// Runs on a worker thread. While logged in, each poll runs at once if its time has passed;
		/// otherwise its timer is restarted for the time left, capped at a full interval. For
		/// example, a notification poll due 300 s after the last one, resumed 100 s later, gets 200
		/// 000 ms. When the app is not logged in, it logs in again from scratch.
		/// </summary>
		private void OnAppOnResume(object obj)
		{
			Task.Run(() =>
			{
				if (IsLoggedIn)
				{
					// server information
					if (serverInformationTimerNextExecution <= DateTime.UtcNow)
					{
						if (RefreshServerInformations())
						{
							// The timer restarts with whatever interval it last had.
							serverInformationTimer.Start();
						}
					}
					else
					{
						var nextExecution = serverInformationTimerNextExecution - DateTime.UtcNow;
						var interval = nextExecution.TotalMilliseconds;
						if (interval < 0)
						{
							if (!RefreshServerInformations())
							{
								return;
							}
						}
						else if (interval > serverInformationTimerInterval)
						{
							// The cap keeps a clock change while asleep from pushing the next
							// refresh further out than one normal interval.
							interval = serverInformationTimerInterval;
						}

						serverInformationTimer.Interval = interval;
						serverInformationTimer.Start();
					}

					// notifications
					if (refreshNotificationsTimerNextExecution <= DateTime.UtcNow)
					{
						RefreshNotificationsAsync();
					}
					else
					{
						var nextExecution = refreshNotificationsTimerNextExecution - DateTime.UtcNow;
						var interval = nextExecution.TotalMilliseconds;
						if (interval < 0)
						{
							RefreshNotificationsAsync();
						}
						else
						{
							if (interval > refreshNotificationsTimerInterval)
							{
								interval = refreshNotificationsTimerInterval;
							}

							refreshNotificationsTimer.Interval = interval;
							refreshNotificationsTimer.Start();
						}
					}
				}
				else
				{
					IsFirstLoginAttempt = true;
					ConnectAsync();
				}
			});
		}
	}
}
