using System;
using System.IO.Ports;
using DORRERIO.Log;
using DORRERIO.ServiceModel;
using DORRERIO.ServiceModel.Properties;
using System.Configuration;

namespace DORRERIO.Terminals
{
	public class Worldline : IDisposable
	{
		private bool disposed = false;
		private SerialPort serialPort = new SerialPort();

		/// <summary>
		/// Default constructor
		/// </summary>
		public Worldline()
		{
			//Read config
			Timeout = int.Parse(ConfigurationManager.AppSettings["SerialTimeout"]);
			// SerialPort rejects a negative ReadTimeout other than -1, so SerialTimeout must be at
			// least 199; 3000 gives a read timeout of 2800.
			serialPort.ReadTimeout = Timeout - 200;
			TerminalMode = bool.Parse(ConfigurationManager.AppSettings["UnAttendedTerminal"]) ? TerminalMode.UnAttended : TerminalMode.Attended;
			//Init state machine as IdleState
			CurrentState = new IdleState(this);
		}

		/// <summary>
		/// Current state of the terminal
		/// </summary>
		public State CurrentState { get; set; }

		/// <summary>
		/// Serial port used to communicate with the terminal
		/// </summary>
		public SerialPort SerialPort
		{
			get { return serialPort; }
		}

		/// <summary>
		/// Serial communication timeout in milliseconds
		/// </summary>
		public int Timeout { get; set; }

		/// <summary>
		/// Terminal mode property
		/// </summary>
		public TerminalMode TerminalMode { get; private set; }

		/// <summary>
		/// Terminal MerchantId setting
		/// </summary>
		public string MerchantId { get; set; }

		/// <summary>
		/// Terminal Id setting
		/// </summary>
		public string TerminalId { get; set; }

		/// <summary>
		/// Terminal version setting
		/// </summary>
		public string TerminalVersion { get; set; }

		/// <summary>
		/// Passing true makes any call to this method a compile error.
		/// </summary>
		[Obsolete("This method is obsolete. Call Execute instead.", true)]
		public void SendRequest(Request request, Response response)
		{
			if (request == null) throw new ArgumentNullException(nameof(request), Resources.szNullArgument);
			if (response == null) throw new ArgumentNullException(nameof(response), Resources.szNullArgument);
			// Stale bytes are dropped first so a leftover ACK cannot satisfy the ENQ wait.
			SerialPort.DiscardInBuffer();
			SerialPort.DiscardOutBuffer();
			try
			{
				//1st Phase (ENQ)
				Logger.Instance.Debug($"{Resources.szTransmit}{((char)ASCIICode.Enquiry)}");
				SerialPort.WriteBinary(((char)ASCIICode.Enquiry).ToString());
				bool isValid = WaitForResponse() == ASCIICode.Acknowledge;
				if (isValid)
				{
					//2nd Phase (CMD)
					Logger.Instance.Debug($"{Resources.szTransmit}{request.ToString()}");
					SerialPort.WriteBinary(request.ToString());
					isValid = WaitForResponse() == ASCIICode.Acknowledge;
				}
				else throw new Exception(Resources.szPhaseENQ);
				if (isValid)
				{
					//3rd Phase (RSP)
					isValid = response.TryParse(WaitForResponse(response.Size));
				}
				else throw new Exception(Resources.szPhaseCMD);
				string answer;
				if (isValid)
				{
					//4th Phase (Packet format acceptance)
					answer = $"{((char)ASCIICode.DataLinkEscape)}{((char)ASCIICode.EndOfTransmission)}{((char)ASCIICode.Acknowledge)}";
					Logger.Instance.Debug($"{Resources.szTransmit}{answer}");
					SerialPort.WriteBinary(answer);
					response.IsError = false;
				}
				else
				{
					// The NAK frame goes out before the throw, so the terminal learns of the
					// rejection.
					answer = $"{((char)ASCIICode.DataLinkEscape)}{((char)ASCIICode.EndOfTransmission)}{((char)ASCIICode.NegativeAcknowledge)}";
					Logger.Instance.Debug($"{Resources.szTransmit}{answer}");
					SerialPort.WriteBinary(answer);
					throw new Exception(Resources.szPhaseRSP);
				}
			}
			catch (Exception ex)
			{
				// Every failure ends here and is reported only through IsError, not thrown to the
				// caller.
				Logger.Instance.Debug(ex.Message);
				response.IsError = true;
			}
		}

		/// <summary>
		///  Request execution
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		public void Execute(Request request, Response response)
		{
			// Requests are accepted only while the state is exactly IdleState; a subclass of
			// IdleState is rejected too.
			if (CurrentState.GetType() == typeof(IdleState))
			{
				if (request != null && response != null)
				{
					CurrentState.Response = response;
					CurrentState.TriggerTransition(request);
				}
				else throw new Exception(Resources.szInitializationError);
			}
			else throw new Exception(Resources.szStateMachineError);
		}

		//Waits for Device response
		internal ASCIICode WaitForResponse()
		{
			//This cycle is for wait the device response.
			//If no response is detected, get out the loop and send a time out signal
			int localTimeout = Timeout;
			ASCIICode response = ASCIICode.Timeout;
			// This stays '\0' if nothing arrives; any character other than ACK or NAK also yields
			// Timeout.
			char charResponse = '\0';
			do
			{
				if (SerialPort.BufferCount() > 0)
				{
					charResponse = (char)SerialPort.ReadChar();
					// The first character received ends the wait, so only one character is ever
					// read.
					localTimeout = 0;
					Logger.Instance.Debug($"{Resources.szReceived}{charResponse.ToString()}");
				}
				else
				{
					//Sleeps for a period of time
					System.Threading.Thread.Sleep(100);
					//Decrements the time out for 100ms
					localTimeout -= 100;
				}
			}
			while (localTimeout > 0);
			if (charResponse == (char)ASCIICode.Acknowledge) response = ASCIICode.Acknowledge;
			else if (charResponse == (char)ASCIICode.NegativeAcknowledge) response = ASCIICode.NegativeAcknowledge;
			return response;
		}

		internal string WaitForResponse(int sizeOfResponse)
		{
			//This cycle is for wait the device response
			//If no response is detected, get out the loop and send a time out signal
			int localTimeout = Timeout;
			string response = string.Empty;
			int iread = 0;
			do
			{
				iread = SerialPort.BufferCount();
				byte[] buf = new byte[iread];
				if (iread > 0)
				{
					int reads = SerialPort.Read(buf, 0, iread);
					if (reads > 0)
					{
						response += System.Text.Encoding.ASCII.GetString(buf, 0, reads);
						Logger.Instance.Debug($"{Resources.szReceived}size:{response.Length}<{response}");
						int endOfTransmission = response.IndexOf((char)ASCIICode.EndOfText);
						// A frame is complete once ETX and one more character (the LRC) are in;
						// "STX ABC ETX L" has ETX at 4 and needs length 6. Later bytes are cut
						// off.
						if (endOfTransmission > -1 && !(response.Length < (endOfTransmission + 2)))
						{
							response = response.Substring(0, endOfTransmission + 2);
							localTimeout = 0;
						}
						else if (!(response.Length < sizeOfResponse))
						{
							response = response.Substring(0, sizeOfResponse);
							localTimeout = 0;
						}
					}
				}
				else
				{
					//Sleeps for a period of time
					System.Threading.Thread.Sleep(100);
					//Decrements the time out for 100ms
					localTimeout -= 100;
				}
			}
			while (localTimeout > 0);
			return ValidateResponse(response);
		}

		private string ValidateResponse(string response)
		{
			// The LRC covers everything after STX up to and including ETX; "STX ABC ETX L" returns
			// "ABC".
			if (response.Length > 2 && response[0] == (char)ASCIICode.StartOfText && response[response.Length - 2] == (char)ASCIICode.EndOfText)
				if (Utilities.CalculateLongitudinalRedundancyCheck(response.Substring(1, response.Length - 2)) == response[response.Length - 1])
					return response.Substring(1, response.Length - 3);
			Logger.Instance.Error(Resources.szBadResponse);
			return string.Empty;
		}

		#region IDisposable

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
				}
				serialPort.Dispose();
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Worldline()
		{
			Dispose(false);
		}
		#endregion
	}
}
