/*
 * Opens a VISA message-based session on the given resource while the object is being constructed.
 * It sets a 200 ms timeout and, on a serial interface, a 75 ms recovery time and fixed port
 * settings. It then confirms the device with *IDN? and CALOPT? before the constructor returns.
 * Write, Read and Query are the only members that reach the instrument. Any VISA or formatter
 * failure goes through DisposeAndThenLogAndThrowException, which disposes the communicator before
 * throwing. After that, Write and Read throw ObjectDisposedException, so Query fails as well. The
 * Connect overloads and LockObject throw NotSupportedException, and Disconnect does nothing.
 */
using System;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using Ivi.Visa;
using MCSPlatformCommon.Communicators;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;

namespace PrisaDex.PrisaDex336
{
	public class Communicator : ICommunicator, IDisposable
	{
		public const string InstrumentName = "PrisaDex336";
		public const int RecoveryTimeMillisecondsWhenSerial = 75;

		private const int DefaultTimeoutMilliseconds = 200;
		/// <summary>
		/// Guards Write and the Write-then-Read pair in Query. Query takes this lock and then calls
		/// Write, which takes it again. Monitor locks are re-entrant, so the nested lock does not
		/// deadlock.
		/// </summary>
		private readonly object lockObject = new object();

		private readonly OptionCard optionCard;
		private readonly IRecoveryTimeObserver recoveryTimeObserver;
		private readonly ILogger logger;
		private IMessageBasedSession messageBasedSession;
		/// <summary>
		/// Holds the last command written and is used only to name the command in Read error
		/// messages.
		/// </summary>
		private string sentQuery;
		private bool disposed;

		public Communicator(string resource, OptionCard optionCard, IRecoveryTimeObserver recoveryTimeObserver, ILogger logger)
		{
			ActualResource = resource;
			this.optionCard = optionCard;
			this.recoveryTimeObserver = recoveryTimeObserver;
			this.logger = logger;

			// Initialize can throw here, after it has disposed the session, so a failed check
			// means no instance reaches the caller.
			Initialize();
			this.logger.Info($"Temperature controller communicator on {ActualResource} is created.");
		}

		public string Instrument => InstrumentName;
		public string ActualResource { get; }
		public string InstrumentSignature { get; } = string.Empty;
		public bool IsSimulator => false;
		public ICommunicationLogger CommunicationLogger { get; set; }
		public object LockObject => throw new NotSupportedException();
		
		public void Connect(MCSPlatformCommon.Settings.InterfaceSettings interfaceSettings)
		{
			throw new NotSupportedException();
		}

		public string Connect(MCSPlatformCommon.Settings.InterfaceSettings interfaceSettings, string idQueryCommand, string instrumentSignature)
		{
			throw new NotSupportedException();
		}

		public void Disconnect()
		{
		}

		public void Write(string command)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Communicator");
			}
		
			try
			{
				lock(lockObject)
				{
					// Called before every write and under the lock, so the observer sees writes in
					// the same order they are sent.
					recoveryTimeObserver.ObserveRecoveryTime();
					messageBasedSession.FormattedIO.WriteLine(command);
					sentQuery = command;
				}
			}
			catch (VisaException ex)
			{
				var msg = $"Write error on {ActualResource}. Command = '{command}'. Exception = {ex}";
				DisposeAndThenLogAndThrowException(msg, ex);
			}
			catch (TypeFormatterException ex)
			{
				var msg = $"Write error on {ActualResource}. Command = '{command}'. Exception = {ex}";
				DisposeAndThenLogAndThrowException(msg, ex);
			}
		}

		public string Read()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Communicator");
			}

			string response = string.Empty;

			try
			{
				response = messageBasedSession.FormattedIO.ReadLine();
				// Removes every CR LF pair anywhere in the text, not only a trailing one.
				response = response.Replace("\r\n", string.Empty);
			}
			catch (VisaException ex)
			{
				var msg = $"Read error on '{sentQuery}' on {ActualResource}. Exception = {ex}";
				DisposeAndThenLogAndThrowException(msg, ex);
			}
			catch (TypeFormatterException ex)
			{
				var msg = $"Read error on '{sentQuery}' on {ActualResource}. Exception = {ex}";
				DisposeAndThenLogAndThrowException(msg, ex);
			}

			// Each catch path ends in a throw, so this return is reached only after a successful
			// read.
			return response;
		}

		public string Query(string query)
		{
			// Holding the lock across both calls stops another thread's Query from writing between
			// this write and its read and taking this reply.
			lock (lockObject)
			{
				Write(query);
				return Read();
			}
		}

		/// <summary>
		/// The override is not used, so the 200 ms session timeout still applies.
		/// </summary>
		public string Query(string query, int timeoutOverrideInMilliseconds)
		{
			return Query(query);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Null-conditional because the failure path in
					// OpenSessionAndThrowIfCannotBeOpened disposes before any session has been
					// assigned.
					messageBasedSession?.Dispose();
					logger.Info($"Temperature controller communicator on {ActualResource} is disposed.");
					disposed = true;
				}
			}
		}

		private void Initialize()
		{
			messageBasedSession = OpenSessionAndThrowIfCannotBeOpened();
			messageBasedSession.TimeoutMilliseconds = DefaultTimeoutMilliseconds;
			// Only a serial session gets the 75 ms recovery time and the port settings. Other
			// interface types keep whatever the observer already holds.
			if (messageBasedSession.HardwareInterfaceType == HardwareInterfaceType.Serial)
			{
				recoveryTimeObserver.RecoveryTimeMilliseconds = RecoveryTimeMillisecondsWhenSerial;
				ThrowIfSetComPortParametersError();
			}

			// Both checks use Query, so they must run after the session, timeout and port settings
			// are in place.
			ThrowIfDeviceIsNotPrisaDex336();
			ThrowIfSpecifiedOptionCardNotFound();
		}

		private void ThrowIfSetComPortParametersError()
		{
			try
			{
				// Sets 57600 baud, 7 data bits, one stop bit, odd parity and no flow control.
				// Reads end at the termination character.
				var serialSession = (ISerialSession)messageBasedSession;
				serialSession.BaudRate = 57600;
				serialSession.DataBits = 7;
				serialSession.StopBits = SerialStopBitsMode.One;
				serialSession.Parity = SerialParity.Odd;
				serialSession.FlowControl = SerialFlowControlModes.None;
				serialSession.TerminationCharacterEnabled = true;
				serialSession.ReadTermination = SerialTerminationMethod.TerminationCharacter;
			}
			catch (NativeVisaException ex)
			{
				messageBasedSession.Dispose();
				var msg = $"{nameof(ThrowIfSetComPortParametersError)}() error - {ex.Message}.";
				DisposeAndThenLogAndThrowException(msg, ex);
			}
		}

		private IMessageBasedSession OpenSessionAndThrowIfCannotBeOpened()
		{
			IMessageBasedSession session = null;

			try
			{
				session = (IMessageBasedSession)GlobalResourceManager.Open(ActualResource);
			}
			catch (NativeVisaException ex)
			{
				var msg = $"No such resource '{ActualResource}' is available on this computer.";
				DisposeAndThenLogAndThrowException(msg, ex);
			}

			return session;
		}

		private void ThrowIfDeviceIsNotPrisaDex336()
		{
			var response = Query("*IDN?");
			// A substring match, so any text before or after the model string in the reply is
			// accepted.
			if (response.Contains("LSCI,MODEL336"))
			{
				return;
			}

			// 2020-07-14 - Sometimes, immediately after the PrisaDex336 is turned on, it responds with a blank string on the
			// first query. It returns a valid response on the 2nd query attempt.
			response = Query("*IDN?");
			if (!response.Contains("LSCI,MODEL336"))
			{
				messageBasedSession.Dispose();
				var msg = $"The device connected to {ActualResource} is not a PrisaDex Model 336.\nThe device returned \"{response}\" on *IDN?.";
				DisposeAndThenLogAndThrowException(msg);
			}
		}

		private void ThrowIfSpecifiedOptionCardNotFound()
		{
			var response = Query("CALOPT?");

			OptionCard optionCard;
			// Enum.TryParse also accepts numeric text, including numbers that are not defined in
			// OptionCard. Such a value then fails the comparison that follows.
			bool parseSuccessful = Enum.TryParse(response, out optionCard);

			if (!parseSuccessful)
			{
				messageBasedSession.Dispose();
				var msg = $"Invalid option card value '{response} is returned from the PrisaDex 336.";
				DisposeAndThenLogAndThrowException(msg);
			}
			else if (optionCard != this.optionCard)
			{
				messageBasedSession.Dispose();
				var msg = $"The Model 336 does not have the required option card ({this.optionCard}).";
				DisposeAndThenLogAndThrowException(msg);
			}
		}

		/// <summary>
		/// This is the shared failure path. It disposes the communicator first and then logs at
		/// Fatal. It wraps the cause when there is one, under the instrument name.
		/// </summary>
		private void DisposeAndThenLogAndThrowException(string msg, Exception inner = null)
		{
			Dispose();
			logger.Fatal(msg);
			if (inner == null)
			{
				throw new MCSPlatformCommon.Communicators.InstrumentCommunicationException(Instrument, msg);
			}
			throw new MCSPlatformCommon.Communicators.InstrumentCommunicationException(Instrument, msg, inner);
		}
	}
}
