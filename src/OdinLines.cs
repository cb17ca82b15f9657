using System.Linq;
using UnityEngine;

namespace OdinsStoneWhispers
{
    // The lines Odin says.
    internal static class OdinLines
    {
        // What Odin says when no rock is close by.
        private static readonly string[] SilentLines =
        {
            "The stones are silent here...",
            "Nothing stirs nearby. Wander further...",
            "No whispers in this place. Not yet...",
            "Only ordinary rocks here, wanderer..."
        };

        // The built-in lines in Odin's voice.
        private static readonly string[] BuiltIn =
        {
            "Something mysterious is in the air...",
            "The stones are whispering again...",
            "Something old and patient is watching you...",
            "Even the wind has gone quiet. Listen...",
            "Not every rock is only a rock...",
            "There is wisdom near, if you would stoop to find it...",
            "The ground hums beneath your feet...",
            "Something here remembers the first winter...",
            "Look closer, wanderer. The land keeps a secret nearby...",
            "Something is staring at you. Something... grey.",
            "A small thing with a great deal to say is close...",
            "I hung nine nights for wisdom. Some find it lying in the grass...",
            "The air tastes of riddles...",
            "Hush. Something nearby is thinking very slowly...",
            "My ravens circle. They have seen something strange below...",
            "A stone that dreams lies near. Can you hear it breathing?"
        };

        private static int _last = -1;

        // A random line for when no rock is close by.
        public static string Silent()
        {
            // This may repeat the previous silent line; only Next avoids repeats.
            return SilentLines[Random.Range(0, SilentLines.Length)];
        }

        // A random line, never the same one twice in a row when there is more than one to pick from.
        public static string Next()
        {
            string[] pool = Lines();
            // With one line, the retry loop below could never pick anything but _last and would
            // spin forever, so that line is returned directly.
            if (pool.Length == 1)
            {
                return pool[0];
            }
            int pick;
            do
            {
                // The upper bound is exclusive, so every index from 0 to Length - 1 can come up.
                pick = Random.Range(0, pool.Length);
            } while (pick == _last);
            _last = pick;
            return pool[pick];
        }

        // Plugin.CustomLines if anything usable was typed there, separated by |; the built-in Odin lines otherwise. Re-read on every line, so edits to the config apply without a restart.
        private static string[] Lines()
        {
            string custom = Plugin.CustomLines.Value;
            if (!string.IsNullOrWhiteSpace(custom))
            {
                // Entries are trimmed and blanks dropped: "a | |b " gives ["a", "b"], and " | "
                // gives nothing, so the built-in lines are used.
                string[] split = custom.Split('|').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                if (split.Length > 0)
                {
                    // An index from a longer pool points past this one, so it is cleared before
                    // the repeat check uses it.
                    if (_last >= split.Length)
                    {
                        _last = -1;
                    }
                    return split;
                }
            }
            return BuiltIn;
        }
    }
}
