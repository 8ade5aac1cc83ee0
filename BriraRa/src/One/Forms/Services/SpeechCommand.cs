/*
 * Base class for voice commands: a subclass decides in Match whether the recognized text applies
 * to it and does the work in Execute. The protected helpers compare words case-insensitively after
 * trimming whitespace and common punctuation from each side. MatchFirst looks only at the first
 * word, while MatchSequence checks that a set of words appears in order anywhere in the text.
 */
using System;
using System.Threading.Tasks;
using LorleTec.Foundations;

namespace One.Forms.Services
{
	public abstract class SpeechCommand
	{

        public abstract bool Match(SpeechCommandArgs args);
        public abstract Task Execute(SpeechCommandArgs args);

        // Support for implementing new commands

        protected string EscapeWord(string word) {
            return word.Trim(' ', '\t', '\n', '\r', ';', '.', ',', '?', '!');
        }

        /// <summary>
        /// Splits the text into the first word and the rest. It returns the matching entry from
        /// words as written, or null if none matches. For example, "Open, door" with ("open") trims
        /// "Open," to "Open" and returns "open".
        /// </summary>
        protected string MatchFirst(SpeechCommandArgs args, params string[] words) {
            string[] values = (args.Text ?? "").Split(' ', 2);
            string result = null;
            if (values.Length > 0) {
                string first = EscapeWord(values[0]);
                foreach (string word in words) {
                    if (string.Compare(word, first, true) == 0) {
                        result = word;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each word is searched from index n onward and must be found for the next one to be
        /// tried. An empty words array returns false.
        /// </summary>
        protected bool MatchSequence(SpeechCommandArgs args, params string[] words) {
            string[] values = (args.Text ?? "").Split(' ');
            bool result = false;
            if (values.Length >= words.Length) {
                int n = 0;
                foreach (string word in words) {
                    result = false;
                    for (int i = n; i < values.Length; i++) {
                        if (string.Compare(word, EscapeWord(values[i]), true) == 0) {
                            // The post-increment assigns the old value of i to n, so the next
                            // word's search starts at the token that just matched. For example,
                            // ("go", "go") matches "go home".
                            n = i++;
                            result = true;
                            break;
                        }
                    }
                    if (!result) {
                        break;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds the recognized text. It may be null, which the matching helpers treat as an empty
    /// string.
    /// </summary>
    public class SpeechCommandArgs
    {
        public string Text { get; private set; }
        public SpeechCommandArgs(string text) {
            Text = text;
        }
    }
}
