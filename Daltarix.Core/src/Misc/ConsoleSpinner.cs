using System;
using System.Threading;

namespace Daltarix.Core.Misc
{
    /// <summary>
    /// Console spinner for displaying while loading.
    /// </summary>
    public class ConsoleSpinner : IDisposable
    {
        /// <summary>
        /// Spinner sequence pattern
        /// </summary>
        private const string Sequence = @"/-\|";
        
        /// <summary>
        /// Spinner counter
        /// </summary>
        private int _counter;
        
        /// <summary>
        /// Cursor position left
        /// </summary>
        private readonly int _left;

        /// <summary>
        /// Cursor position top
        /// </summary>
        private readonly int _top;
        
        /// <summary>
        /// Refresh delay in ms
        /// </summary>
        private readonly int _delay;
        
        /// <summary>
        /// Spinner active
        /// </summary>
        private bool _active;
        
        /// <summary>
        /// Spinner thread holder
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Initializes console spinner
        /// </summary>
        /// <param name="loadingMessage">Message to be displayed next to spinner.</param>
        /// <param name="delay">Refresh delay.</param>
        public ConsoleSpinner(string loadingMessage, int delay = 100)
        {
            // This starts the message on a fresh line so that the remembered cursor column belongs
            // to this line only.
            if (Console.CursorLeft != 0)
            {
                Console.WriteLine();
            }
            
            Console.Write($"{loadingMessage} ");
            // The spinner character is always redrawn at this spot, one column after the message
            // and its space.
            _left = Console.CursorLeft;
            _top = Console.CursorTop;
            _delay = delay;
            _thread = new Thread(Spin);
        }

        /// <summary>
        /// Starts the spinner
        /// </summary>
        public void Start()
        {
            _active = true;
            // A thread can run only once, so after Stop, Start spins on a new one.
            if (!_thread.IsAlive)
            {
                _thread = new Thread(Spin);
                _thread.Start();
            }
        }

        /// <summary>
        /// Stops the spinner.
        /// </summary>
        public void Stop()
        {
            _active = false;
            // The spin thread checks the flag between sleeps, so it is waited for before the
            // character is blanked; blanking leaves the message on screen without a frozen
            // spinner glyph.
            if (_thread.IsAlive)
            {
                _thread.Join();
            }

            Draw(' ');
            Console.WriteLine();
            Console.ResetColor();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Spins the spinner
        /// </summary>
        private void Spin()
        {
            while (_active)
            {
                Turn();
                Thread.Sleep(_delay);
            }
        }
        
        /// <summary>
        /// Turns the spinner in circle
        /// </summary>
        private void Turn()
        {
            // The counter is incremented before use, so the first frame is '-'. The modulo keeps
            // the index within 0 to 3.
            Draw(Sequence[++_counter % Sequence.Length]);
        }
        
        /// <summary>
        /// Draws spinner in console
        /// </summary>
        /// <param name="c">char to be drawed</param>
        private void Draw(char c)
        {
            Console.SetCursorPosition(_left, _top);
            // The color stays green after each draw, and only Stop resets it.
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Write(c);
        }
    }
}
