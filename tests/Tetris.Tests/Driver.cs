using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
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

        static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, Instance) ?? Field(type.BaseType, name);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)Field(o.GetType(), name).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            Field(o.GetType(), name).SetValue(o, value);
        }

        /// <summary>
        /// Holds the given keys (none releases all) for a number of frames. Each frame is one
        /// update of the game's fixed step, however long drawing takes on this machine.
        /// </summary>
        public static void Step(Game1 game, int frames, params Keys[] keys)
        {
            setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
            for (int i = 0; i < frames; i++)
            {
                var timer = Get<Stopwatch>(game, "_gameTimer");
                if (timer != null)
                {
                    Set(game, "_accumulatedElapsedTime", game.TargetElapsedTime);
                    Set(game, "_previousTicks", timer.Elapsed.Ticks);
                }
                game.RunOneFrame();
            }
        }

        /// <summary>Draws the game's frame again and reads one pixel of it back.</summary>
        public static Color Pixel(Game1 game, int x, int y)
        {
            typeof(Game1).GetMethod("Draw", Instance).Invoke(game, new object[] { Get<GameTime>(game, "_gameTime") });
            var pixel = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>A game started with Enter, its first piece in play.</summary>
        public static Game1 Started()
        {
            var game = new Game1();
            Step(game, 1);
            Step(game, 1, Keys.Enter);
            Step(game, 1);
            return game;
        }

        /// <summary>Puts figure n in play next frame, through the game's own spawn.</summary>
        public static void Spawn(Game1 game, int figure)
        {
            Set(game, "nextblock", figure);
            Set(game, "col", -1);
            Step(game, 1);
        }

        /// <summary>The cells of the piece in play.</summary>
        public static (int x, int y)[] Cells(Game1 game)
        {
            return Get<Array>(game, "a").Cast<object>().Select(p => (Get<int>(p, "x"), Get<int>(p, "y"))).ToArray();
        }

        /// <summary>Holds Down until the piece locks into the field; returns the frames taken.</summary>
        public static int DropUntilLocked(Game1 game)
        {
            for (int frames = 1; frames < 300; frames++)
            {
                Step(game, 1, Keys.Down);
                if (Get<int>(game, "col") == -1)
                    return frames;
            }
            throw new Exception("the piece never locked");
        }

        public static string Text(Game1 game, string textObject)
        {
            return Get<string>(Get<Shared.TextObject>(game, textObject), "text");
        }
    }
}
