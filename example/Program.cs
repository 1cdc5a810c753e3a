/*
 * Reads commands from standard input until it ends, splits each line on spaces and sends the first
 * word to one mmMethodsEnc call, printing the reply. Sessions are named by their index in
 * GetSessionList, which Session reads again on every command, so an index means whatever the list
 * holds at that moment. Any exception is printed and the loop goes on, including a missing word or
 * a bad number. Both quit and end of input call Stop.
 */
using System;
using System.Linq;
using MultiMedia.Enc;

namespace Example
{
    /// <summary>
    /// The host program's part: one command a line from standard input, and what each call
    /// returns printed (OK for a null reply).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries keeps repeated spaces from producing empty words, so a blank
                // line yields zero words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "start":
                            MM_SERVER_INIT init = new MM_SERVER_INIT { CultureName = MM_CULTURE_NAME.MM_EN_GB, ApplicationCount = 1, BCreateLog = 1 };
                            // Credentials are set only when both words are present: "start u" has
                            // two words, fails the > 2 test and sets neither.
                            if (words.Length > 2) { init.UserName = words[1]; init.Password = words[2]; }
                            // uint.Parse throws on a negative or non-numeric count, and the catch
                            // below reports it.
                            if (words.Length > 3) init.ApplicationCount = uint.Parse(words[3]);
                            Print(mmMethodsEnc.Start(init));
                            break;
                        case "list":
                            MM_SERVER_SESSION[] sessions = mmMethodsEnc.GetSessionList();
                            for (int i = 0; i < sessions.Length; i++)
                                Console.WriteLine("{0} {1} {2} {3} {4}", i, sessions[i].FriendlyName, sessions[i].URL, sessions[i].Active, sessions[i].Status);
                            break;
                        case "settings":
                            Console.WriteLine(mmMethodsEnc.ShowSettings(Session(words[1])));
                            break;
                        case "about":
                            Console.WriteLine(mmMethodsEnc.ShowAbout());
                            break;
                        case "text":
                            Print(mmMethodsEnc.DrawText(Session(words[1]),
                                new MM_OVERLAY_TEXT { Text = String.Join(" ", words.Skip(2)), AlignTop = true, Color = 0x00FF00 }));
                            break;
                        case "privacy":
                            // Any word other than "on" turns privacy off, and a missing word
                            // throws IndexOutOfRange, which the catch reports.
                            Print(mmMethodsEnc.PrivacyMode(Session(words[1]), words[2] == "on"));
                            break;
                        case "activate":
                            Print(mmMethodsEnc.Activate(words[1]));
                            break;
                        case "stop":
                            // Only the exact word "admin" passes true.
                            Console.WriteLine(mmMethodsEnc.Stop(words.Length > 1 && words[1] == "admin"));
                            break;
                        case "quit":
                            mmMethodsEnc.Stop();
                            return;
                        default:
                            Console.WriteLine("Commands: start [user password [appcount]], list, settings N, about, text N words, privacy N on|off, activate KEY, stop [admin], quit");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }
            mmMethodsEnc.Stop();
        }

        private static object Session(string index)
        {
            // An index outside the freshly read list throws, and the command loop's catch reports
            // it.
            return mmMethodsEnc.GetSessionList()[int.Parse(index)].HSession;
        }

        private static void Print(string reply)
        {
            // A null reply counts as success here.
            Console.WriteLine(reply ?? "OK");
        }
    }
}
