using ConConnect.Properties;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConConnect.Windows;

namespace ConConnect.Services
{
	public static class Utils
	{
		private const int CHARS_HIDDEN_WHEN_LOGGING_INFORMATION = 3;
		public static Button GetButtonThatHidesWindow(Router router, Window window)
		{
			Button resultToHideForm;
			// Each form type exposes its toggle button under a different name; null is returned
			// for any other form.
			if(router.activeForm is ScreenPopWindow)
			{
				resultToHideForm = ((ScreenPopWindow)router.activeForm).SearchTaskbarButton;
			}
			else if(router.activeForm is ManualSearchWindow)
			{
				resultToHideForm = ((ManualSearchWindow)router.activeForm).SearchTaskbarButton;
			}
			else if(router.activeForm is ClickToDialWindow)
			{
				resultToHideForm = ((ClickToDialWindow)router.activeForm).CallButton;
			}
			else if(router.activeForm is MainWindow)  // MainWindow 
			{
				resultToHideForm = ((MainWindow)router.activeForm).CallButton;
			}
			else
			{
				resultToHideForm = null;
			}
			return resultToHideForm;
		}

		public static void MoveToClickToDial(Router router, Window window)
		{
			if (router.connectedOk)
			{
				// The wait cursor is restored only if navigation returns without throwing.
				window.Cursor = Cursors.Wait;
                router.NavigateToClickToDialForm();
				window.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// async void: the caller cannot await it, and exceptions from cleanup escape to the
		/// dispatcher.
		/// </summary>
		public static async void Shutdown(string message = "User closing application")
		{
			Logger.StoreLog(message, LoggingEventFrom.USER);
			
			// Cleanup WebSocket and other resources before shutdown
			await CleanupResourcesAsync();
			
			// Resources are cleaned up first so sockets close before the application shuts down;
			// NLog is flushed last so cleanup messages are written.
			Application.Current.Shutdown();
			LogManager.Shutdown();
		}
		
		/// <summary>
		/// Cleans up resources like WebSocket connections before application shutdown
		/// </summary>
		public static async Task CleanupResourcesAsync()
		{
			try
			{
                // Close the EventListener WebSocket if connected
                foreach (Window window in Application.Current.Windows)
                {
					// Only MainWindow contributes a socket and token; other windows return null
					// and are skipped by the helpers.
					MyWebSocket ws = GetWebSocketFromWindow(window);
					CancellationTokenSource cancellationTokenSource = GetCancellationTokenFromWindow(window);

					// The socket is disconnected before its token is cancelled so the close
					// handshake can complete.
					await SafeDisconnectWebSocket(ws);
					SafeCancelToken(cancellationTokenSource);

					// The ALTATEC session is closed only if InitializeWithID opened one.
					AltatecCommunications.AltatecComms altatecComms = window is MainWindow ? GetFieldValue<Router>(window, "router")?.altatecComms : null;
					if (!string.IsNullOrEmpty(altatecComms?.sessionID as string))
					{
						altatecComms.LogOutAltatec();
					}
				}
            }
			catch (Exception ex)
			{
				// Log cleanup errors but don't prevent shutdown
				Logger.GenLogger.Info($"Error during cleanup: {ex.Message}", LoggingEventFrom.USER);
			}
		}

		private static async Task SafeDisconnectWebSocket(MyWebSocket webSocket)
		{
			if (webSocket == null)
			{
				return;
			}
			
			try
			{
				await webSocket.DisconnectAsync(true);
			}
			catch (ObjectDisposedException)
			{
				// WebSocket or underlying resources already disposed - this is expected during shutdown
				Logger.GenLogger.Debug("WebSocket already disposed during cleanup - this is expected during application shutdown");
			}
			catch (InvalidOperationException)
			{
				// WebSocket in invalid state (like already closed) - this is also fine during shutdown
				Logger.GenLogger.Debug("WebSocket in invalid state during cleanup - connection may have been closed already");
			}
		}

		private static void SafeCancelToken(CancellationTokenSource tokenSource)
		{
			if (tokenSource == null)
			{
				return;
			}
			
			try
			{
				if (!tokenSource.Token.IsCancellationRequested)
				{
					tokenSource.Cancel();
				}
			}
			catch (ObjectDisposedException)
			{
				// Task continuations may have already disposed the token source - this is expected
				Logger.GenLogger.Debug("CancellationTokenSource already disposed during cleanup - background tasks may have completed already");
			}
		}

		/// <summary>
		/// Reading fields by name means renaming m_ws or m_cts silently turns cleanup into a no-op.
		/// </summary>
		private static MyWebSocket GetWebSocketFromWindow(Window window)
		{
			// Use reflection to get the private m_ws field from MainWindow
			return window is MainWindow ? GetFieldValue<MyWebSocket>(window, "m_ws") : null;
		}

		private static CancellationTokenSource GetCancellationTokenFromWindow(Window window)
		{
			// Use reflection to get the private m_cts field from MainWindow
			return window is MainWindow ? GetFieldValue<CancellationTokenSource>(window, "m_cts") : null;
		}

		private static T GetFieldValue<T>(object obj, string fieldName) where T : class
		{
			var field = obj.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			return field?.GetValue(obj) as T;
		}
		
		public static string EditRegistrationDetails(Services.AltatecCommunications.Registration patientRecord)
		{
			return $"Patient {patientRecord.DBID}, Home Number: {HideLastCharacters(patientRecord.HomeTelephone, CHARS_HIDDEN_WHEN_LOGGING_INFORMATION)}, Mobile Number: {HideLastCharacters(patientRecord.Mobile, CHARS_HIDDEN_WHEN_LOGGING_INFORMATION)}";
		}

		public static string EditPatientsDetails(List<AltatecCommunications.Patient> patients)
		{
			string result = "";
			foreach (AltatecCommunications.Patient patient in patients)
			{
				result = result + patient.DBID + ";";
			}
			return result;
		}

		/// <summary>
		/// Masks up to the last N characters in place; "07123456" becomes "07123***", and a text
		/// shorter than N is fully masked.
		/// </summary>
		public static string HideLastCharacters(string text, int numberOfCharsHidden = CHARS_HIDDEN_WHEN_LOGGING_INFORMATION)
		{
			if (text == null)
			{
				return "";
			}

			char[] lengthUnmasked = text.ToCharArray();
			for (int i = 0; i < numberOfCharsHidden; i++)
			{
				if (lengthUnmasked.Length > i)
				{
					lengthUnmasked[lengthUnmasked.Length-1 - i] = '*';
				}
			}
			return new string(lengthUnmasked);
		}

		/// <summary>
		/// Checks if currently active agent status allows to place calls
		/// </summary>
		/// <param name="ws">WebsSocket</param>
		/// <returns></returns>
		public static bool CanPlaceCallsWithCurrentAgentStatus(MyWebSocket ws)
		{
			// Available, handling an email, chat or work item, and any break reason allow calling;
			// all other states do not.
			return	ws.m_ctx.agentState == AgentState.AVAILABLE ||
					ws.m_ctx.agentState == AgentState.HANDLING_EMAIL ||
					ws.m_ctx.agentState == AgentState.HANDLING_CHAT ||
					ws.m_ctx.agentState == AgentState.HANDLING_WORK_ITEM ||
					!(ws.m_ctx.agentState < AgentState.BREAK_REASONS_START_VALUE); // The agent is not on a call - in Agent Administration the status is 0 - 999;
		}
    }

}
