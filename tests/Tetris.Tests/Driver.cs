using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetris.Tests
{
    /// <summary>
    /// Drives the real game as Program does: keys go into MonoGame's own keyboard state and
    /// RunOneFrame steps it. Private state is read by reflection only where nothing public shows it.
    /// </summary>
    static class Driver
    {
        const BindingFlags Instance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Instance).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, Instance).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Instance).Invoke(o, args);
        }

        /// <summary>Holds the given keys (none releases all) for a number of frames.</summary>
        public static void Step(Game1 game, int frames, params Keys[] keys)
        {
            setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
            for (int i = 0; i < frames; i++)
                game.RunOneFrame();
        }

        public static string Text(Shared.TextObject text)
        {
            return Get<string>(text, "text");
        }
    }
}
