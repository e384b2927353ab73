// Stand-in for the speech engine of System.Speech (System.Speech.Synthesis.SpeechSynthesizer), which Mono lacks;
// 004's CAudioFeedback calls it. Only the members CAudioFeedback calls: SpeakAsync writes the text with the rate and
// volume it would be spoken at to standard error. 004's project copies it beside EVVETIA.Tools.dll off Windows only;
// 004 is still compiled against the framework's System.Speech, and Windows keeps its own.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Speech.Synthesis
{
    public class Prompt
    {
    }

    public class SpeechSynthesizer : IDisposable
    {
        public int Volume { get; set; } = 100;

        public int Rate { get; set; }

        public Prompt SpeakAsync(string textToSpeak)
        {
            Console.Error.WriteLine("Speech (rate " + Rate + ", volume " + Volume + "): " + textToSpeak);
            return new Prompt();
        }

        public void Dispose()
        {
        }
    }
}
