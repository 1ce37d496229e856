/*
 * Runs one request/response exchange with a serial payment terminal as a chain of state objects
 * sharing one Terminal, Request and Response. Constructing a state registers it as CurrentState,
 * and Enquiry, Command and Parse run their step from their constructors. Idle's TriggerTransition
 * therefore drives enquiry, sending and parsing as nested constructor calls, which return once a
 * new IdleState is current. A missing acknowledgement, a failed parse or an exception inside a
 * step's try block marks the Response as an error and leads to Idle.
 */
using System;
using System.IO.Ports;
using System.Text;

using DORRERIO.Log;
using DORRERIO.ServiceModel;
using DORRERIO.ServiceModel.Properties;

namespace DORRERIO.Terminals
{
    public static class SerialPortExtensions
    {
        /// <summary>
        /// A closed port reports 0 instead of reading BytesToRead, which throws on a closed port.
        /// </summary>
        public static int BufferCount(this SerialPort port)
        {
            if (port.IsOpen) return port.BytesToRead;
            return 0;
        }

        /// <summary>
        /// An already open port keeps its current name and still returns true; any exception while
        /// opening returns false.
        /// </summary>
        public static bool Open(this SerialPort port, string portName)
        {
            try
            {
                if (port.IsOpen == false)
                {
                    port.PortName = portName;
                    port.Open();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static void WriteBinary(this SerialPort port, string command)
        {
            byte[] requestBuffer = new byte[command.Length];

            for (int x = 0; x < command.Length; x++)
            {
                // Each character becomes one ASCII byte; a character above 127 is sent as the
                // encoding's '?' replacement instead of its own value.
                requestBuffer[x] = ASCIIEncoding.ASCII.GetBytes((command.Substring(x, 1)))[0];
            }

            port.Write(requestBuffer, 0, requestBuffer.Length);
        }
    }

    public abstract class State
    {
        /// <summary>
        /// Each state is a new object, so result starts false and stays false when the step throws
        /// before assigning it.
        /// </summary>
        protected bool result;

        public Worldline Terminal { get; protected set; }

        public Request Request { get; protected set; }

        public Response Response { get; set; }

        public abstract void TriggerTransition(Request request);

        /// <summary>
        /// Subclasses must set Terminal before calling this, since it assigns CurrentState on it.
        /// </summary>
        protected virtual void Initialize()
        {
            Logger.Instance.Debug(String.Format("FSM: {0}", GetType().Name));
            Terminal.CurrentState = this;
        }
    }

    public class IdleState : State
    {
        public IdleState(State state) :
            this(state.Terminal, state.Request, state.Response)
        {

        }

        public IdleState(Worldline terminal, Request request, Response response)
        {
            Terminal = terminal;
            Request = request;
            Response = response;
            Initialize();
        }

        /// <summary>
        /// Request and Response stay null here. TriggerTransition supplies the request, but
        /// Response must first be set through its public setter, because later states write IsError
        /// on it.
        /// </summary>
        public IdleState(Worldline terminal)
        {
            Terminal = terminal;
            Initialize();
        }

        public override void TriggerTransition(Request request)
        {
            Request = request;

            // Clears bytes left from any earlier exchange so they are not read as this exchange's
            // replies.
            Terminal.SerialPort.DiscardInBuffer();
            Terminal.SerialPort.DiscardOutBuffer();

            StateChangeCheck();
        }

        private void StateChangeCheck()
        {
            // Constructing the next state is the transition: it registers itself and runs its
            // step, and no reference to it is kept.
            new EnquiryState(this);
        }
    }

    public class EnquiryState : State
    {
        public EnquiryState(State state) :
            this(state.Terminal, state.Request, state.Response)
        {

        }

        public EnquiryState(Worldline terminal, Request request, Response response)
        {
            Terminal = terminal;
            Request = request;
            Response = response;

            Initialize();
            TriggerTransition(Request);
        }

        public override void TriggerTransition(Request request)
        {
            try
            {
                Logger.Instance.Debug(Resources.szTransmit + (char)ASCIICode.Enquiry);
                Terminal.SerialPort.WriteBinary(((char)ASCIICode.Enquiry).ToString());

                // Any reply other than ACK, or an exception from writing or waiting, leaves result
                // false.
                result = Terminal.WaitForResponse() == ASCIICode.Acknowledge;
            }
            catch
            {
                Logger.Instance.Debug(Resources.szPhaseENQ);
            }

            StateChangeCheck();
        }

        private void StateChangeCheck()
        {
            if (result) new CommandState(this);
            else
            {
                Response.IsError = true;

                new IdleState(this);
            }
        }
    }

    public class CommandState : State
    {
        public CommandState(State state) :
            this(state.Terminal, state.Request, state.Response)
        {

        }

        public CommandState(Worldline terminal, Request request, Response response)
        {
            Terminal = terminal;
            Request = request;
            Response = response;

            Initialize();
            TriggerTransition(Request);
        }

        public override void TriggerTransition(Request request)
        {
            try
            {
                Logger.Instance.Debug(Resources.szTransmit + request.ToString());
                // ToString yields the request class's framed serial record: STX, the fields, ETX
                // and the check character.
                Terminal.SerialPort.WriteBinary(request.ToString());

                result = Terminal.WaitForResponse() == ASCIICode.Acknowledge;
            }
            catch
            {
                Logger.Instance.Debug(Resources.szPhaseCMD);
            }

            StateChangeCheck();
        }

        private void StateChangeCheck()
        {
            if (result) new ParseState(this);
            else
            {
                Response.IsError = true;

                new IdleState(this);
            }
        }
    }

    public class ParseState : State
    {
        public ParseState(State state)
        {
            Terminal = state.Terminal;
            Request = state.Request;
            Response = state.Response;

            Initialize();
            TriggerTransition(Request);
        }

        public override void TriggerTransition(Request request)
        {
            try
            {
                // Success depends only on TryParse; an exception from the read or the parse leaves
                // result false.
                result = Response.TryParse(Terminal.WaitForResponse(Response.Size));
            }
            catch
            {
                Logger.Instance.Debug(Resources.szPhaseRSP);
            }

            // The closing sequence is DLE EOT, then ACK after a good parse or NAK otherwise,
            // telling the terminal whether its reply was accepted.
            string finalSeq = result ? ((char)ASCIICode.DataLinkEscape).ToString() + (char)ASCIICode.EndOfTransmission + (char)ASCIICode.Acknowledge :
                ((char)ASCIICode.DataLinkEscape).ToString() + (char)ASCIICode.EndOfTransmission + (char)ASCIICode.NegativeAcknowledge;

            Logger.Instance.Debug(Resources.szTransmit + finalSeq);
            Terminal.SerialPort.WriteBinary(finalSeq);

            Response.IsError = result == false;

            StateChangeCheck();
        }

        private void StateChangeCheck()
        {
            // Parsing always ends in Idle, whether or not it succeeded.
            new IdleState(this);
        }
    }
}
