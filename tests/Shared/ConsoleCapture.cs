/*
 * Redirects Console.In and Console.Out for a test and restores the previous reader and writer on
 * Dispose. Input is either a fixed string or a blocking queue fed by Type. Output is collected
 * under a lock, so the test can read it while program threads are still writing. Length lets a
 * caller mark a position and later take only the text written after it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace Shared
{
    /// <summary>
    /// The program's local console: the input given at the start or lines typed by the test, and
    /// everything the program writes.
    /// </summary>
    internal sealed class ConsoleCapture : IDisposable
    {
        private readonly TextWriter oldOut = Console.Out;
        private readonly TextReader oldIn = Console.In;
        private readonly LockedWriter writer = new LockedWriter();
        private readonly TypedInput typed;

        /// <param name="input">all the input; without it the console waits for the lines given to Type</param>
        public ConsoleCapture(string input = null)
        {
            // Only the null-input form sets typed, so Type is meant for that form.
            if (input == null)
                Console.SetIn(typed = new TypedInput());
            else
                Console.SetIn(new StringReader(input));
            Console.SetOut(writer);
        }

        public string Text => writer.Text;

        public int Length => writer.Length;

        public void Type(string line)
        {
            typed.Lines.Add(line);
        }

        public bool WaitFor(string text, int timeoutMs)
        {
            return Wait.Until(() => Text.Contains(text), timeoutMs);
        }

        public void Dispose()
        {
            // Completing the queue makes a blocked ReadLine return null, so a thread reading the
            // console ends instead of waiting forever.
            typed?.Lines.CompleteAdding();
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }

        private sealed class TypedInput : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            public override string ReadLine()
            {
                string line;
                // Blocks until a line is given; it returns null, as at end of input, once adding
                // is completed.
                return Lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        private sealed class LockedWriter : TextWriter
        {
            private readonly StringBuilder sb = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            public string Text
            {
                get { lock (sb) return sb.ToString(); }
            }

            public int Length
            {
                get { lock (sb) return sb.Length; }
            }

            /// <summary>
            /// TextWriter's other Write overloads end up here, so all output is appended under the
            /// same lock.
            /// </summary>
            public override void Write(char value)
            {
                lock (sb) sb.Append(value);
            }

            public override void Write(string value)
            {
                lock (sb) sb.Append(value);
            }
        }
    }
}
