/*
 * Runs a falling-block puzzle on the XNA game loop. A 20-row by 10-column integer grid holds
 * locked cells by colour index, and four Point cells in a hold the falling piece. Update moves,
 * turns, drops and locks that piece, then CheckLines compacts full rows and AddScore adds points.
 * Every change is made on a and checked with check; on failure, a is restored from the copy in b.
 * Smooth motion comes from the float offsets offY, positionX and rotation, which Draw adds to
 * whole-cell positions so a piece is drawn sliding toward cells it already occupies. Draw renders
 * the board twice, first into reflectionMap and then to the screen with that texture on the
 * backplane, and then draws the preview piece and the sprite text that UpdateTextPosition lays out
 * from projected board points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;


using System.Xml.Serialization;
using System.Collections.Generic;

using Shared;

namespace Tetris
{
    /// <summary>
    /// Game subclass whose constructor, Initialize, LoadContent, Update and Draw are driven by the
    /// XNA framework; the fields below hold all board, piece, animation and layout state shared
    /// between those calls.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {

        #region TetrisGame Variables
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Model cubeObj;

        /// <summary>
        /// Camera target and position; the camera is rebuilt from these on every resize, and Draw's
        /// first pass builds its own view matrix from them.
        /// </summary>
        Vector3 camTarget;
        Vector3 camPosition;
        Camera camera;

        BasicEffect basicEffect;

        /// <summary>
        /// Base points for clearing one to four rows at once; AddScore multiplies the matching
        /// value by level, so two rows at level 3 give 100 * 3 = 300.
        /// </summary>
        const int SCORE_ONE = 40;
        const int SCORE_TWO = 100;
        const int SCORE_THREE = 300;
        const int SCORE_FOUR = 1200;
        int PlayerScore = 0;
        SoundEffect SFXding;
        SoundEffect SFXflopp;
        SoundEffect SFXlevelUp;
        SoundEffect SFXgameOver;
        SoundEffect SFXWoosh;
        SoundEffect SFXTetris;
        /// <summary>
        /// Off-screen target that Draw's first pass renders into and the second pass puts on the
        /// backplane as a texture; it is recreated at the client size on resize.
        /// </summary>
        RenderTarget2D reflectionMap;
        VertexBuffer vertexBuffer;
        Model columnObj;
        Model backObj;
        Model frameObj;
        Model blockModel;
        int PlayerLines = 0;

        /// <summary>
        /// Indexed by the cell values 1 to 7 stored in field and by col; index 0 is never assigned,
        /// because 0 marks an empty cell.
        /// </summary>
        BlockColor[] blockColor = new BlockColor[8];
        struct BlockColor
        {
            public Vector3 diffuse;
            public Vector3 specular;

            public BlockColor(Vector3 diff, Vector3 spec)
            {
                diffuse = diff;
                specular = spec;
            }
        }
        /// <summary>
        /// Vertical draw offset of the falling piece in rows. moveDown sets it to -1 after a step,
        /// so the piece is drawn one row above its cells, and Update raises it back toward 0;
        /// passing 0 triggers the next step.
        /// </summary>
        float offY = 0.0f;
        /// <summary>
        /// Accumulated turn angle in degrees, used only to animate turns. It grows by 90 per turn
        /// and is reset to 0 when a piece spawns or locks, because Draw turns the spawn layout of
        /// the piece by this total.
        /// </summary>
        float rotation = 0.0f;
        bool isRotating = false;
        float rotationStep = 0.0f;
        float rotationTarget;

        /// <summary>
        /// positionX is the sideways draw offset in columns, running from +1 or -1 back to 0 after
        /// a move; while isMoving is set, no new sideways move is taken.
        /// </summary>
        bool isMoving = false;
        float positionX = 0;

        /// <summary>
        /// Shape table. The first four entries of a row are cell codes on a two-column grid,
        /// decoded as x = code % 2 and y = code / 2, so row 1's codes 1, 3, 5, 7 give x = 1 and y =
        /// 0 to 3. Entry 1 is the turn pivot, and entries 5 and 6 are subtracted from the draw
        /// position.
        /// </summary>
        float[][] figures = new float[8][];

        /// <summary>
        /// Shape and colour index of the falling piece, 1 to 7; -1 means no piece, which makes the
        /// next Update spawn one.
        /// </summary>
        int col = -1;
        const int ROWS = 20;
        const int COLUMNS = 10;

        /// <summary>
        /// Milliseconds a piece may rest on something before it locks; moveDown counts it down on
        /// each blocked step and refills it to 200 only when a piece locks.
        /// </summary>
        float newBlockTimeout = 200.0f;

        /// <summary>
        /// Animations added by AddScore; each is updated in Update and rendered after the text in
        /// Draw.
        /// </summary>
        List<Animation> animation = new List<Animation>();
        BmFont bmFont;

        public enum GameState
        {
            GAMEOVER,
            PLAYING,
            PAUSED
        }
        /// <summary>
        /// A new window starts in GAMEOVER, so the blinking start prompt is shown until Enter is
        /// pressed.
        /// </summary>
        public GameState gameState = GameState.GAMEOVER;


        /// <summary>
        /// Shape index of the preview piece, 1 to 7, or -1 before the first spawn of a game.
        /// </summary>
        int nextblock = -1;
        float speed = 0.03f;
        float moveSpeed = 1.0f;
        int level = 1;
        /// <summary>
        /// Board rows, indexed field[y][x] with y = 0 at the top; a value above 0 is a locked cell
        /// of that colour.
        /// </summary>
        int[][] field = new int[ROWS][];
        struct Point
        {
            public int x;
            public int y;
        }
        /// <summary>
        /// a holds the four cells of the falling piece; b is the copy used to undo a rejected
        /// change and, on locking, the cells written into field.
        /// </summary>
        Point[] a = new Point[4];
        Point[] b = new Point[4];
        /// <summary>
        /// Set by a turn to the same array object as a, not a copy, so during the turn animation
        /// oldpos[1] is the current pivot cell.
        /// </summary>
        Point[] oldpos;

        Random rand = new Random();

        TextObject pressToPlay;
        TextObject scoreText;
        TextObject scorePoints;
        TextObject levelText;
        TextObject levelPoints;
        TextObject lineText;
        TextObject linePoints;
        TextObject pauseText;
        TextObject nextText;

        /// <summary>
        /// Half the width and the height of the NEXT label in board units, set by
        /// UpdateTextPosition and used by Draw to place the preview.
        /// </summary>
        float GuiBlockWidth = 1.0f;
        float GuiBlockHeight = 1.0f;

        /// <summary>
        /// Bounding box of the preview shape in its own two-column grid, refreshed by
        /// CreateNextBlock and used by Draw to centre the preview.
        /// </summary>
        float minx = 5.0f;
        float miny = 5.0f;
        float maxx = 0;
        float maxy = 0;

        float nextWidth, nextHeight;

        bool clientsizeChanging = false;

        SpriteFont font;
        Texture2D fontTexture;

        /// <summary>
        /// Edge flag for the P key: it is set when a press toggles pause and cleared when P is
        /// released, so holding P toggles only once.
        /// </summary>
        int PauseKey = 0;

        //controls
        Keys DWN = Keys.Down;
        /// <summary>
        /// Extra turn and drop keys, defaulting to Up and Down and replaced through the R key
        /// sequence in Update; the fixed keys in ControllerRotate and ControllerDown keep working
        /// alongside them.
        /// </summary>
        Keys ROT = Keys.Up;

        /// <summary>
        /// keyConf is 0 while waiting for the turn key and 1 while waiting for the drop key.
        /// </summary>
        bool reconfigureKeys = false;
        int keyConf = 0;
        #endregion

        #region TetrisGame
        /// <summary>
        /// Requests a 900 by 800 resizable window; the size handler is attached only after the
        /// first ApplyChanges.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            this.Window.Title = "Classic Teris Reborn";
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferredBackBufferWidth = 900;
            graphics.PreferredBackBufferHeight = 800;
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();
            Content.RootDirectory = "Content";

            this.Window.AllowUserResizing = true;
            this.Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Losing focus pauses a running game; a game that is over or already paused is left alone,
        /// and regaining focus does not resume it.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            if (gameState == GameState.PLAYING)
            {
                gameState = GameState.PAUSED;
            }
        }

        /// <summary>
        /// Changing the back buffer can raise this event again. The flag stops it from recursing
        /// while the render target, camera and text layout are rebuilt for the new size. A
        /// minimised window with no client area keeps them until it is restored.
        /// </summary>
        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            if (!clientsizeChanging && Window.ClientBounds.Width > 0 && Window.ClientBounds.Height > 0)
            {
                clientsizeChanging = true;
                graphics.PreferredBackBufferWidth = this.Window.ClientBounds.Width;
                graphics.PreferredBackBufferHeight = this.Window.ClientBounds.Height;
                if (reflectionMap != null)
                {
                    reflectionMap.Dispose();
                }
                if (GraphicsDevice != null)
                {
                    // The old target is disposed and a new one made at the new client size; the
                    // null check covers a size change before the device exists.
                    reflectionMap = new RenderTarget2D(GraphicsDevice, Window.ClientBounds.Width, Window.ClientBounds.Height, false, SurfaceFormat.Bgr565, DepthFormat.Depth24, 0, RenderTargetUsage.PlatformContents);
                }
                graphics.ApplyChanges();
                camera = new Camera(Window, GraphicsDevice, camPosition, camTarget);
                UpdateTextPosition();
            }
            // Reset on every exit, including a skipped call, so the next real resize is handled.
            clientsizeChanging = false;
        }
        protected override void Initialize()
        {
            // base.Initialize runs LoadContent, so the sprite batch and the text objects exist
            // before the code below uses them.
            base.Initialize();


            for (int y = 0; y < ROWS; y++)
            {
                field[y] = new int[COLUMNS];
            }

            reflectionMap = new RenderTarget2D(GraphicsDevice, Window.ClientBounds.Width, Window.ClientBounds.Height, false, SurfaceFormat.Bgr565, DepthFormat.Depth24, 0, RenderTargetUsage.PlatformContents);


            camTarget = new Vector3(0f, 0.5f, 0);
            camPosition = new Vector3(0f, 0.5f, -18f);
            basicEffect = new BasicEffect(GraphicsDevice);

            basicEffect.Alpha = 1.0f;

            blockColor[1] = new BlockColor(new Vector3(0.4f, 0.6f, 1f), new Vector3(0.7f, 0.7f, 1f));
            blockColor[2] = new BlockColor(new Vector3(1.0f, 0.2f, 0.2f), new Vector3(1f, 0.7f, 0.7f));
            blockColor[3] = new BlockColor(new Vector3(0.4f, 1f, 0.4f), new Vector3(0.7f, 1f, 0.7f));
            blockColor[4] = new BlockColor(new Vector3(1f, 1f, 0f), new Vector3(1f, 1f, 0.7f));
            blockColor[5] = new BlockColor(new Vector3(1f, 1.0f, 1f), new Vector3(1f, 1f, 1f));
            blockColor[6] = new BlockColor(new Vector3(0.0f, 1f, 1f), new Vector3(0.7f, 1f, 1f));
            blockColor[7] = new BlockColor(new Vector3(1f, 0.4f, 1f), new Vector3(1f, 0.7f, 1f));

            // Row 0 is a blank seven-entry row, so shape indices 1 to 7 line up with colour
            // indices.
            figures[0] = new float[7];
            figures[1] = new float[] { 1, 3, 5, 7, 3, 0, 0 };
            figures[2] = new float[] { 2, 4, 5, 7, 4, 0, 0 };
            figures[3] = new float[] { 3, 5, 4, 6, 5, 0, 0 };
            figures[4] = new float[] { 3, 5, 4, 7, 5, 0, 0 };
            figures[5] = new float[] { 2, 3, 5, 7, 5, 0, 0 };
            figures[6] = new float[] { 3, 5, 7, 6, 5, 0, 0 };
            figures[7] = new float[] { 2, 4, 3, 5, 3, 0, 0 };
            // Six vertices form two triangles of a quad spanning x from -1 to 1 and y from -20 to
            // 0, with texture u running from 0 at x = 1 to 1 at x = -1; renderSky scales and draws
            // it.
            VertexPositionTexture[] references = new VertexPositionTexture[6];

            references[0] = new VertexPositionTexture(new Vector3(1f, -20, 1.0f), new Vector2(0, 1));
            references[1] = new VertexPositionTexture(new Vector3(1f, 0, 1.0f), new Vector2(0, 0));
            references[2] = new VertexPositionTexture(new Vector3(-1f, 0, 1.0f), new Vector2(1, 0));
            references[3] = new VertexPositionTexture(new Vector3(1f, -20, 1.0f), new Vector2(0, 1));
            references[4] = new VertexPositionTexture(new Vector3(-1f, -20, 1.0f), new Vector2(1, 1));
            references[5] = new VertexPositionTexture(new Vector3(-1f, 0, 1.0f), new Vector2(1, 0));

            vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), 6, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionTexture>(references);


            camera = new Camera(Window, GraphicsDevice, camPosition, camTarget);


            // Fills the lower half of the board with random values 0 to 6, so blocks show behind
            // the start prompt; zeros stay empty, and StartGame clears the board.
            for (int y = ROWS / 2; y < ROWS; y++)
            {
                for (int x = 0; x < COLUMNS; x++)
                {
                    field[y][x] = rand.Next() % 7;
                }
            }
            scoreText.Initialize(GraphicsDevice, Window, spriteBatch);
            scorePoints.Initialize(GraphicsDevice, Window, spriteBatch);
            levelText.Initialize(GraphicsDevice, Window, spriteBatch);
            levelPoints.Initialize(GraphicsDevice, Window, spriteBatch);
            lineText.Initialize(GraphicsDevice, Window, spriteBatch);
            linePoints.Initialize(GraphicsDevice, Window, spriteBatch);
            pressToPlay.Initialize(GraphicsDevice, Window, spriteBatch);
            pauseText.Initialize(GraphicsDevice, Window, spriteBatch);
            nextText.Initialize(GraphicsDevice, Window, spriteBatch);

            UpdateTextPosition();
        }

        /// <summary>
        /// Replaces the number and centres it under its label again, since a longer number is
        /// wider; the label must already have been placed by UpdateTextPosition.
        /// </summary>
        public void SetScoreValue(int val)
        {
            scorePoints.SetText("" + val);

            scorePoints.SetPosition(scoreText.X() + scoreText.Width() / 2 - scorePoints.Width() / 2, scoreText.Y() + scoreText.Height());
        }
        public void SetLevelValue(int val)
        {
            levelPoints.SetText("" + val);
            levelPoints.SetPosition(levelText.X() + levelText.Width() / 2 - levelPoints.Width() / 2, levelText.Y() + levelText.Height());
        }

        public void SetLinesValue(int val)
        {
            linePoints.SetText("" + val);
            linePoints.SetPosition(lineText.X() + lineText.Width() / 2 - linePoints.Width() / 2, lineText.Y() + lineText.Height());
        }
        /// <summary>
        /// Lays out all text from projected board points, so labels follow the board when the
        /// window is resized. It returns early until a camera exists, and it saves and restores the
        /// camera matrix around its own transforms.
        /// </summary>
        void UpdateTextPosition()
        {
            if (camera == null)
                return;

            /*
             * ___  ____________________
             * | |  scoreText
             * |g|  scorePoints
             * |a|  levelText
             *   |  levelPoints
             *   |  linesText
             *   |  linesPoints
             * |p|
             * |l|
             * |a|
             * |y|  
             * ‾‾‾  ‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾
             * */

            camera.PushMatrix();
            // The same translate that Draw uses for the board is applied, so the projected points
            // below land where the board is drawn.
            camera.SetSTDCamera();
            camera.Translate(5, 11, 0);
            Viewport port = GraphicsDevice.Viewport;
            // p is the pixel position of board point (0, -1); the left-side labels end 64 scaled
            // pixels before it.
            Vector3 p = port.Project(new Vector3(0, -1, 0), camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            Vector2 positionLeft = new Vector2(p.X, p.Y);

            // br and tl are one unit apart on both axes, so width and height are the pixel size of
            // one board unit. Text is scaled by height / 36 * 0.8, which gives a scale of 0.8 when
            // a unit is 36 pixels tall.
            Vector3 br = port.Project(new Vector3(0, 0, 0), camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            Vector3 tl = port.Project(new Vector3(1, 1, 0), camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            float width = br.X - tl.X;
            float height = br.Y - tl.Y;

            // Each text object is checked for null, so the method works when called before
            // LoadContent has created them.
            if (pressToPlay != null)
            {
                pressToPlay.SetScale(height / 36 * 0.8f);
                pressToPlay.SetPosition(Window.ClientBounds.Width / 2 - pressToPlay.Width() / 2, Window.ClientBounds.Height / 2 - pressToPlay.Height() / 2);
            }

            if (scoreText != null)
            {
                scoreText.SetScale(height / 36 * 0.8f);

                scoreText.SetPosition(p.X - scoreText.Width() - 64 * scoreText.GetScale(), p.Y);
            }

            if (scorePoints != null)
            {
                scorePoints.SetScale(height / 36 * 0.8f);
                scorePoints.SetPosition(scoreText.X() + scoreText.Width() / 2 - scorePoints.Width() / 2, scoreText.Y() + scoreText.Height());
            }


            if (levelText != null)
            {
                levelText.SetScale(height / 36 * 0.8f);
                // Each label sits two value-heights below the previous value, which leaves an
                // empty line between the groups.
                levelText.SetPosition(p.X - levelText.Width() - 64 * levelText.GetScale(), scorePoints.Y() + scorePoints.Height() + scorePoints.Height());
            }

            if (levelPoints != null)
            {
                levelPoints.SetScale(height / 36 * 0.8f);
                levelPoints.SetPosition(levelText.X() + levelText.Width() / 2 - levelPoints.Width() / 2, levelText.Y() + levelText.Height());
            }
            if (lineText != null)
            {
                lineText.SetScale(height / 36 * 0.8f);
                lineText.SetPosition(p.X - lineText.Width() - 64 * lineText.GetScale(), levelPoints.Y() + levelPoints.Height() + levelPoints.Height());
            }

            if (linePoints != null)
            {
                linePoints.SetScale(height / 36 * 0.8f);
                linePoints.SetPosition(lineText.X() + lineText.Width() / 2 - linePoints.Width() / 2, lineText.Y() + lineText.Height());
            }

            if (pauseText != null)
            {
                pauseText.SetScale(height / 36 * 0.8f);
                pauseText.SetPosition(Window.ClientBounds.Width / 2 - pauseText.Width() / 2, Window.ClientBounds.Height / 2 - pauseText.Height() / 2);
            }
            // (-11, -1) lies eleven units along the other axis, past the tenth column, and marks
            // where the NEXT label starts.
            p = port.Project(new Vector3(-11, -1, 0), camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);
            Vector2 positionRight = new Vector2(p.X, p.Y);

            if (nextText != null)
            {
                nextText.SetScale(height / 36 * 0.8f);
                nextText.SetPosition(positionRight.X, positionRight.Y);
                // The label size in pixels is divided by the pixel size of one unit to give board
                // units; the width is halved.
                GuiBlockWidth = nextText.Width() / 2 / width;
                GuiBlockHeight = nextText.Height() / height;
            }

            camera.PopMatrix();
        }
        /// <summary>
        /// Loads models, fonts, the sky texture and sounds, and starts background music looping at
        /// low volume. It then creates the text objects at 0, 0; they stay there until Initialize
        /// calls UpdateTextPosition.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            cubeObj = Content.Load<Model>("cube");
            backObj = Content.Load<Model>("backplane");
            frameObj = Content.Load<Model>("frame");
            blockModel = Content.Load<Model>("blockFrame");
            font = Content.Load<SpriteFont>("Arcade_0");
            bmFont = new BmFont("bmfont.xml", "bmfont", Content);

            skyTexture = Content.Load<Texture2D>("sky2");
            SFXding = Content.Load<SoundEffect>("ding");
            SFXflopp = Content.Load<SoundEffect>("flopp");
            SFXgameOver = Content.Load<SoundEffect>("gameover");
            SFXlevelUp = Content.Load<SoundEffect>("level");
            SFXWoosh = Content.Load<SoundEffect>("whoos");
            SFXTetris = Content.Load<SoundEffect>("4line");

            MediaPlayer.Play(Content.Load<Song>("Sample_Artist_-_03_-_Last_Willow_Leaf"));
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = .07f;




            pressToPlay = new TextObject(font, "PRESS ENTER TO PLAY", 0, 0);
            scoreText = new TextObject(font, "SCORE", 0, 0);
            scorePoints = new TextObject(font, "0", 0, 0);
            levelText = new TextObject(font, "LEVEL", 0, 0);
            levelText.SetColor(Color.Yellow);
            levelPoints = new TextObject(font, "0", 0, 0);
            levelPoints.SetColor(Color.Yellow);
            lineText = new TextObject(font, "LINES", 0, 0);
            lineText.SetColor(Color.Red);
            linePoints = new TextObject(font, "0", 0, 0);
            linePoints.SetColor(Color.Red);
            pauseText = new TextObject(font, "PAUSED", 0, 0);
            pauseText.SetColor(Color.Red);
            nextText = new TextObject(font, "NEXT", 0, 0);
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Returns false as soon as any cell in a lies outside the 10 by 20 board, including above
        /// the top row, or on a locked cell. Every move, turn and drop is first made on a and then
        /// undone if this fails.
        /// </summary>
        bool check()
        {
            for (int i = 0; i < 4; i++)
            {
                if (a[i].x < 0 || a[i].x >= COLUMNS || a[i].y < 0 || a[i].y >= ROWS)
                {
                    return false;
                }
                else if (field[a[i].y][a[i].x] > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the board and counters. col is set to 0 rather than -1 and nextblock to -1, so
        /// the next Update spawns through the nextblock branch and picks a random first piece; the
        /// level display shows level - 1, which is 0.
        /// </summary>
        public void StartGame()
        {
            for (int y = 0; y < ROWS; y++)
            {
                field[y] = new int[COLUMNS];
            }

            level = 1;
            a = new Point[4];
            b = new Point[4];
            rotation = 0.0f;
            nextblock = -1;
            col = 0;
            PlayerScore = 0;
            PlayerLines = 0;
            gameState = GameState.PLAYING;

            SetLevelValue(0);
            SetLinesValue(0);
            SetScoreValue(0);
        }

        /// <summary>
        /// Makes the preview the falling piece, or picks a random one when there is no preview, and
        /// then picks a new preview. The falling cells start at column 4 or 5 from row 0 down, and
        /// the preview's bounding box is stored for Draw.
        /// </summary>
        void CreateNextBlock()
        {
            int cola;
            if (nextblock > 0)
            {
                cola = nextblock;
            }
            else
            {
                // Only for the first piece of a game is the generator reseeded from its own next
                // value; rand.Next() % 7 + 1 gives a piece from 1 to 7.
                rand = new Random(rand.Next());
                cola = rand.Next() % 7;
                cola++;
            }
            nextblock = rand.Next() % 7;

 

            nextblock++;
            col = cola;

            for (int i = 0; i < 4; i++)
            {
                a[i].x = (int)figures[cola][i] % 2;
                a[i].y = (int)figures[cola][i] / 2;
                a[i].x += 4;
                // The slide and turn offsets are reset so the new piece is drawn exactly on its
                // cells.
                offY = 0f;
                positionX = 0f;
                rotation = 0f;
            }

            minx = 5;
            miny = 5;
            maxx = 0;
            maxy = 0;

            for (int i = 0; i < 4; i++)
            {
                int x = (int)figures[nextblock][i] % 2;
                int y = (int)figures[nextblock][i] / 2;
                if (x < minx)
                    minx = x;
                if (y < miny)
                    miny = y;
                if (x > maxx)
                    maxx = x;
                if (y > maxy)
                    maxy = y;

            }
            // These are floats, so the division keeps halves: a vertical line has maxx - minx = 0
            // and maxy - miny = 3, giving nextWidth 0 and nextHeight 1.5.
            nextWidth = (maxx - minx) / 2;
            nextHeight = (maxy - miny) / 2;
        }
        /// <summary>
        /// Each controller check reads the keyboard state when it is called; arrows and WASD are
        /// fixed, and rotate and down also accept the configurable ROT and DWN keys.
        /// </summary>
        bool ControllerLeft()
        {
            return Keyboard.GetState().IsKeyDown(Keys.Left) || Keyboard.GetState().IsKeyDown(Keys.A);
        }

        bool ControllerRight()
        {

            return Keyboard.GetState().IsKeyDown(Keys.Right) || Keyboard.GetState().IsKeyDown(Keys.D);
        }

        bool ControllerRotate()
        {
            return Keyboard.GetState().IsKeyDown(Keys.Up) || Keyboard.GetState().IsKeyDown(Keys.W) || Keyboard.GetState().IsKeyDown(Keys.Space) || Keyboard.GetState().IsKeyDown(Keys.Z) || Keyboard.GetState().IsKeyDown(ROT);
        }

        bool ControllerDown()
        {
            return Keyboard.GetState().IsKeyDown(Keys.Down) || Keyboard.GetState().IsKeyDown(Keys.S) || Keyboard.GetState().IsKeyDown(Keys.X) || Keyboard.GetState().IsKeyDown(DWN);
        }

        /// <summary>
        /// Order of one frame: animations, key setup, exit, start and pause, spawning, the
        /// row-slide gate, turn, sideways move, slide and turn animation, falling, then clearing
        /// rows. A step that returns early skips everything after it, including base.Update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Animations advance before any early return, so they keep running while paused or
            // during key setup.
            foreach (Animation anim in animation)
                anim.Update(gameTime);

            #region KeyboardConfiguration

            // Pressing R starts key setup and ends this frame. The next single key other than R
            // becomes the turn key, and the next single key different from it becomes the drop
            // key; frames with several keys or none are ignored.
            if (Keyboard.GetState().IsKeyDown(Keys.R) && !reconfigureKeys)
            {
                reconfigureKeys = true;
                keyConf = 0;
                SFXding.Play(1, -0.5f, 0);
                return;
            }
            else if (reconfigureKeys)
            {
                Keys[] keys = Keyboard.GetState().GetPressedKeys();
                if (keys.Length == 1 && keys[0] != Keys.R)
                {
                    if (keyConf == 0)
                    {
                        ROT = keys[0];
                        keyConf++;
                        SFXding.Play(1, .25f, 0);

                    }
                    else
                    {
                        // Requiring a key other than ROT stops the still-held turn key from also
                        // being taken as the drop key on the following frames.
                        if (keys[0] != ROT)
                        {
                            DWN = keys[0];
                            keyConf = 0;
                            reconfigureKeys = false;
                            SFXding.Play(1, 1, 0);
                        }
                        return;
                    }
                }
            }
            #endregion

            #region Nextframe

            // While keys are being set up, the rest of the update is skipped, including Escape and
            // pause.
            if (reconfigureKeys)
            {
                return;
            }


            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();

            if (gameState == GameState.GAMEOVER)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Enter))
                {
                    StartGame();
                }
            }

            // Toggles only between PLAYING and PAUSED; a press while the game is over does nothing
            // but still sets PauseKey.
            if (Keyboard.GetState().IsKeyDown(Keys.P) && PauseKey == 0)
            {
                if (gameState == GameState.PLAYING)
                {
                    gameState = GameState.PAUSED;
                }
                else if (gameState == GameState.PAUSED)
                {
                    gameState = GameState.PLAYING;
                }
                PauseKey = 1;
            }

            if (!Keyboard.GetState().IsKeyDown(Keys.P))
            {
                PauseKey = 0;
            }

            // Only a running game goes past here; a paused or finished game keeps its state
            // frozen.
            if (gameState != GameState.PLAYING)
                return;

            // nextblock is -1 only after StartGame, so this spawns the first piece of a game.
            if (nextblock == -1)
            {
                CreateNextBlock();
            }

            // col is -1 after a piece locks; a new piece that already overlaps locked cells or
            // leaves the board ends the game.
            if (col == -1)
            {
                CreateNextBlock();

                if (!check())
                {
                    gameState = GameState.GAMEOVER;
                    SFXgameOver.Play(0.7f, 0, 0);
                }
            }

            // animateLines holds, for each row, how many rows it still has to slide down after a
            // clear. The value drops by 0.01 per millisecond, so one row takes 100 ms; while any
            // row slides, input and falling are paused.
            bool isAnimating = false;
            for (int y = 0; y < ROWS; y++)
            {
                if (animateLines[y] > 0f)
                {
                    isAnimating = true;
                    animateLines[y] -= (0.01f * gameTime.ElapsedGameTime.Milliseconds);
                    if (animateLines[y] < 0f)
                    {
                        animateLines[y] = 0f;
                    }
                }
            }

            if (isAnimating)
            {
                return;
            }

            // A turn is refused while a turn animation runs and for shape 7, whose codes 2, 4, 3,
            // 5 decode to a 2 by 2 square.
            if (!isRotating && ControllerRotate() && col != 7)
            {
                // Each cell turns a quarter turn about a[1]. A cell at offset (1, 0) from the
                // pivot ends at (0, 1), and one at (0, 1) ends at (-1, 0).
                Point p = a[1];
                oldpos = a;
                for (int i = 0; i < 4; i++)
                {
                    b[i] = a[i];
                    int x = a[i].y - p.y;
                    int y = a[i].x - p.x;
                    a[i].x = p.x - x;
                    a[i].y = p.y + y;
                }

                // On a blocked turn the cells are restored from b, which holds them as they were
                // before the turn.
                if (!check())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        a[i] = b[i];
                    }
                }
                else
                {
                    // The cells change at once and only the drawing turns, at 0.8 degrees per
                    // millisecond, so the 90 degrees take about 113 ms.
                    rotationTarget = rotation + 90f;
                    rotationStep = 4f * 0.2f;
                    isRotating = true;
                    SFXWoosh.Play(0.5f, -0.2f, 0);
                }
            }


            // A sideways move is taken only when no slide is running, which limits repeats to one
            // column per slide; holding both directions moves neither way.
            if (!isMoving)
            {
                if (ControllerLeft() && !ControllerRight())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        b[i] = a[i];
                        a[i].x--;
                    }
                    if (!check())
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            a[i] = b[i];
                        }
                    }
                    else
                    {

                        // Below -0.1 the piece is still drawn partly in the row above its cells,
                        // so the move is also checked at x - 1, y - 1. It is made only if both
                        // places are free, and y is then restored.
                        if (offY < -0.1f)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                a[i] = b[i];
                            }

                            for (int i = 0; i < 4; i++)
                            {
                                a[i].x--;
                                a[i].y--;
                            }
                            if (!check())
                            {
                                for (int i = 0; i < 4; i++)
                                {
                                    a[i] = b[i];
                                }
                            }
                            else
                            {
                                for (int i = 0; i < 4; i++)
                                {
                                    a[i].y++;
                                }
                                // The cells are already in the new column; positionX = 1 draws
                                // them at the old one, and -0.014 per millisecond slides them
                                // across in about 71 ms.
                                positionX = 1.0f;
                                moveSpeed = -0.014f;
                                isMoving = true;
                            }
                        }
                        else
                        {
                            positionX = 1.0f;
                            moveSpeed = -0.014f;
                            isMoving = true;
                        }
                    }
                }
                // Mirror of the left move with the x direction and slide signs reversed.
                if (!ControllerLeft() && ControllerRight())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        b[i] = a[i];
                        a[i].x++;
                    }
                    if (!check())
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            a[i] = b[i];
                        }
                    }
                    else
                    {
                        if (offY < -0.1f)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                a[i] = b[i];
                            }

                            for (int i = 0; i < 4; i++)
                            {
                                a[i].x++;
                                a[i].y--;
                            }

                            if (!check())
                            {
                                // The outcome of the check one row higher is written to the
                                // console.
                                Console.WriteLine("Move right FAILED!");
                                for (int i = 0; i < 4; i++)
                                {
                                    a[i] = b[i];
                                }
                            }
                            else
                            {
                                Console.WriteLine("Move right passed!");
                                for (int i = 0; i < 4; i++)
                                {
                                    a[i].y++;
                                }
                                positionX = -1.0f;
                                moveSpeed = 0.014f;
                                isMoving = true;
                            }
                        }
                        else
                        {
                            positionX = -1.0f;
                            moveSpeed = 0.014f;
                            isMoving = true;
                        }
                    }
                }
            }

            // Advances the slide and sets it to 0 once it crosses zero, so a long frame cannot
            // overshoot.
            if (isMoving)
            {
                positionX += moveSpeed * gameTime.ElapsedGameTime.Milliseconds;
                if (moveSpeed < 0)
                {
                    if (positionX < 0)
                    {
                        positionX = 0;
                        isMoving = false;
                    }
                }
                else
                {
                    if (positionX > 0)
                    {
                        positionX = 0;
                        isMoving = false;
                    }
                }
            }

            // Once past rotationTarget the angle is set to it, which leaves rotation at the sum of
            // finished turns.
            if (isRotating)
            {
                rotation += rotationStep * gameTime.ElapsedGameTime.Milliseconds;

                if (rotationTarget < rotation)
                {
                    rotation = rotationTarget;
                    isRotating = false;
                }
            }

            // Fall rate in rows per millisecond: level 1 gives 0.001, one row per second, and
            // holding down gives 0.02, one row per 50 ms.
            float modifier = (level / 1000f);
            if (ControllerDown())
            {
                modifier = 0.02f;
            }
            offY += modifier * gameTime.ElapsedGameTime.Milliseconds;
            // offY passes 0 once the piece has been drawn down onto its cells. moveDown then steps
            // it or counts toward locking, and any offset still above 0 is cut back to 0.
            if (offY > 0f)
            {
                moveDown(gameTime);
                if (offY > 0f)
                {
                    offY = 0.0f;
                }
            }
            // Rows are checked every running frame, right after a possible lock.
            int line = CheckLines();
            if (line > 0)
            {
                AddScore(line);
            }



            // Leaves b equal to a at the end of each frame.
            for (int i = 0; i < 4; i++)
            {
                b[i] = a[i];
            }

            #endregion

            base.Update(gameTime);
        }

        /// <summary>
        /// Counts of 1 to 4 rows add their base value times level; any other count adds no score
        /// but still adds to PlayerLines. CheckLines may already have raised level for these rows,
        /// so the multiplier is the level after them.
        /// </summary>
        public void AddScore(int line)
        {
            // rand.Next() % 3f is 0, 1 or 2, so the pitch is 0.2, 0.3 or 0.4.
            float pitch = (rand.Next() % 3f / 10.0f) + 0.2f;
            if (line == 1)
            {
                PlayerScore += SCORE_ONE * level;
            }
            if (line == 2)
            {
                PlayerScore += SCORE_TWO * level;
            }
            if (line == 3)
            {
                PlayerScore += SCORE_THREE * level;
            }
            if (line == 4)
            {
                PlayerScore += SCORE_FOUR * level;
            }

            PlayerLines += line;
            // Each scoring clear adds one animation built with bmFont.
            animation.Add(new Animation(bmFont));




            if (line == 4)
            {
                SFXTetris.Play(0.5f, 0, 0);
            }
            else
            {
                SFXding.Play(1.0f, pitch, 0.0f);
            }

            // The level is shown as level - 1, matching the 0 that StartGame displays for level 1.
            SetLevelValue(level - 1);
            SetLinesValue(PlayerLines);
            SetScoreValue(PlayerScore);
        }

        /// <summary>
        /// True only when all COLUMNS entries of the row are above 0; the loop stops at the first
        /// empty cell.
        /// </summary>
        bool IsLineComplete(int[] ln)
        {
            int count = 0;
            for (int i = 0; i < COLUMNS; i++)
            {
                if (ln[i] > 0)
                {
                    count++;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Per-row slide distance in rows, set by CheckLines and counted down in Update; Draw
        /// subtracts it from each row's y so that moved rows start at their old place.
        /// </summary>
        float[] animateLines = new float[ROWS];
        /// <summary>
        /// Compacts the board in one bottom-up pass: y reads each row and row is the next row to
        /// write. A full row is copied, but row stays in place, so the next row read overwrites it.
        /// With row 19 full and row 18 partial, row 18 is copied into 19 and gets animateLines 1.
        /// </summary>
        int CheckLines()
        {
            //find lines consisten of 10 points
            int row = ROWS - 1;
            int lines = 0;
            for (int y = ROWS - 1; y >= 0; y--)
            {
                animateLines[row] = lines;
                int count = 0;
                for (int x = 0; x < COLUMNS; x++)
                {
                    if (field[y][x] > 0)
                    {
                        count++;
                    }
                    field[row][x] = field[y][x];
                }
                if (count < COLUMNS)
                {
                    row--;
                }
                else
                {
                    lines++;
                    // Level rises each time the running total reaches a multiple of 20: with 18
                    // lines before and three cleared, the second row makes 20 and raises it.
                    if ((PlayerLines + lines) % 20 == 0)
                    {
                        SFXlevelUp.Play();
                        level++;
                    }
                }
            }
            // The rows above the last one written are emptied because no row above them can fill
            // them. With no full row, row ends at -1 and the top row keeps its cells.
            for (; row >= 0; row--)
            {
                field[row] = new int[COLUMNS];
            }
            return lines;
        }

        /// <summary>
        /// Tries to move the piece one row down. On success the draw offset is set so the step
        /// looks continuous; when blocked, the piece waits out the lock delay and is then written
        /// into field.
        /// </summary>
        void moveDown(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                b[i] = a[i];
                a[i].y++;
            }
            if (!check())
            {
                for (int i = 0; i < 4; i++)
                {
                    a[i] = b[i];
                }
                // Time spent blocked counts down from 200 ms. Once it falls below 0, the cells in
                // b are written into field with the piece's colour, and col = -1 asks Update for a
                // new piece.
                newBlockTimeout -= gameTime.ElapsedGameTime.Milliseconds;

                if (newBlockTimeout < 0)
                {

                    newBlockTimeout = 200.0f;
                    SFXflopp.Play();
                    for (int i = 0; i < 4; i++)
                    {
                        field[b[i].y][b[i].x] = col;
                    }

                    col = -1;
                    offY = 0.0f;
                    rotation = 0.0f;
                    positionX = 0.0f;
                }
                else
                {
                    for (int i = 0; i < 4; i++)
                    {
                        a[i] = b[i];
                    }
                    // While the delay runs, the piece rests with offset 0 on its row.
                    offY = 0f;
                }

            }
            else
            {
                // After a step the piece is drawn one row above its new cells and slides down as
                // Update raises offY.
                offY = -1.0f;
            }
        }
        #endregion

        /// <summary>
        /// Draws every mesh of model at board position pos inside a pushed camera matrix. pos is
        /// negated in the translate, so larger x and y move the other way in local space. With
        /// uselight false, only the matrices and texture are set on each effect, and alpha is
        /// ignored.
        /// </summary>
        void RenderModel(Vector2 pos, Model model, Vector3 color, Vector3 specular, Texture2D texture = null, float alpha = 1f, bool uselight = true)
        {
            camera.PushMatrix();
            camera.Translate(-pos.X, -pos.Y, 0);
            foreach (var mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    if (texture != null)
                    {
                        effect.TextureEnabled = true;
                        effect.Texture = texture;
                    }
                    else
                    {
                        effect.TextureEnabled = false;
                        effect.Texture = null;
                    }
                    effect.View = camera.ViewMatrix;
                    effect.World = camera.WorldMatrix;
                    effect.Projection = camera.ProjectionMatrix;
                    if (uselight)
                    {
                        effect.Alpha = alpha;
                        effect.EnableDefaultLighting();

                        effect.DiffuseColor = color;
                        // The material's specular colour is white, and the tint passed as specular
                        // is set on the two lights.
                        effect.SpecularColor = new Vector3(1, 1, 1);

                        effect.LightingEnabled = true;
                        effect.DirectionalLight0.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f); // a gray light
                        effect.DirectionalLight0.Direction = new Vector3(-1, 0, 0);
                        effect.DirectionalLight0.SpecularColor = specular;

                        // Turn on the second directional light
                        effect.DirectionalLight1.DiffuseColor = new Vector3(0, 0f, 0f);
                        // With a black diffuse colour set just above, this light adds only
                        // highlights.
                        effect.DirectionalLight1.Direction = new Vector3(0, -1, 0);
                        effect.DirectionalLight1.SpecularColor = specular;

                        effect.AmbientLightColor = new Vector3(0.2f, 0.2f, 0.2f);

                        effect.PreferPerPixelLighting = true;       // lighting calculated at the pixel level
                    }
                }
                mesh.Draw();
            }
            camera.PopMatrix();
        }

        Texture2D skyTexture;

        /// <summary>
        /// Draws the quad from vertexBuffer through basicEffect, scaled 24 by 1.5 and moved back,
        /// with culling off so it shows from either side; that rasterizer state stays on the device
        /// afterwards.
        /// </summary>
        public void renderSky()
        {
            camera.PushMatrix();
            camera.Scale(24, 1.5f, 0);
            camera.Translate(0, 15, 3);

            basicEffect.World = camera.WorldMatrix;
            basicEffect.View = camera.ViewMatrix;
            basicEffect.Projection = camera.ProjectionMatrix;
            basicEffect.TextureEnabled = true;
            basicEffect.Texture = skyTexture;

            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            RasterizerState rasterizerState = new RasterizerState();
            rasterizerState.CullMode = CullMode.None;
            GraphicsDevice.RasterizerState = rasterizerState;
            basicEffect.TextureEnabled = true;
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                basicEffect.Alpha = 1f;
                pass.Apply();
                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
            }
            camera.PopMatrix();
        }
        /// <summary>
        /// Runs the board drawing twice: first into reflectionMap with the sky only, then to the
        /// screen with the sky, the backplane textured with reflectionMap and the frame. Each pass
        /// then draws locked blocks and the falling piece; after both, the preview, the text and
        /// the animations are drawn.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            camera.SetSTDCamera();
            camera.PushMatrix();

            for (int looper = 0; looper < 2; looper++)
            {
                if (looper == 0)
                {
                    // The target is cleared to white with zero alpha before this pass draws into
                    // it.
                    GraphicsDevice.SetRenderTarget(reflectionMap);
                    GraphicsDevice.Clear(Color.FromNonPremultiplied(255, 255, 255, 0));
                    camera.PushMatrix();

                    // This pass uses its own projection with aspect 0.5 and a view from
                    // camPosition to camTarget, plus a small shift, so its picture differs from
                    // the screen view.
                    camera.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(60.0f),
                    0.5f,
                    1f,
                    1000.0f);

                    camera.ViewMatrix = Matrix.CreateLookAt(camPosition, camTarget,
                    Vector3.Up);

                    camera.WorldMatrix = Matrix.CreateWorld(Vector3.Zero,
                    Vector3.Forward, Vector3.Up);
                    camera.Translate(0, -0.5f, -0.7f);
                    renderSky();


                }
                else
                {
                    // Pops the matrix pushed at the start of the first pass before drawing to the
                    // back buffer.
                    camera.PopMatrix();
                    GraphicsDevice.SetRenderTarget(null);
                    renderSky();
                    camera.PushMatrix();
                    camera.Translate(-0.05f, 0, 1.6f);
                    RenderModel(new Vector2(6f, 9f), backObj, new Vector3(1f, 1f, 1f), new Vector3(0f, 0f, 0f), reflectionMap);
                    RenderModel(new Vector2(6f, 9f), frameObj, new Vector3(1f, 1f, 1f), new Vector3(0f, 0f, 0f));
                    camera.PopMatrix();
                }

                #region Render stopped blocks
                camera.PushMatrix();
                bool isAnimating = false;
                // Translate (5, 11) matches UpdateTextPosition. Each block is drawn at its cell
                // centre, lowered by animateLines while its row slides.
                camera.Translate(5f, 11f, 0.3f);
                camera.Scale(1f, 1f, 0.5f);
                for (int y = 0; y < ROWS; y++)
                {
                    if (animateLines[y] > 0f)
                        isAnimating = true;
                    for (int x = 0; x < COLUMNS; x++)
                    {
                        if (field[y][x] != 0)
                        {
                            RenderModel(new Vector2(x + 0.5f, y + 0.5f - animateLines[y]), cubeObj, blockColor[field[y][x]].diffuse, blockColor[field[y][x]].specular);
                        }
                    }
                }
                // During a turn, Rotate is called with the same angle that is used below for the
                // piece's cells.
                if (isRotating)
                {
                    camera.Rotate(0, 0, rotation + 180);
                }
                #endregion

                #region Render playing block
                if (gameState == GameState.PLAYING || gameState == GameState.PAUSED)
                {
                    // The falling piece is hidden while any row slides.
                    if (col > -1 && !isAnimating)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (!isRotating)
                            {
                                // Drawn at the cell centre plus the slide offsets positionX and
                                // offY.
                                RenderModel(new Vector2(a[i].x + 0.5f - figures[col][5] + positionX, a[i].y + 0.5f - figures[col][6] + offY), cubeObj, blockColor[col].diffuse, blockColor[col].specular);
                            }
                            else
                            {
                                // During a turn, the cells are drawn from the spawn layout. Each
                                // offset from cell i to cell 1 is turned about z by rotation + 180
                                // degrees, which equals the offset from cell 1 to cell i turned by
                                // rotation, and is then placed around the pivot oldpos[1].
                                Vector3 point = new Vector3((int)figures[col][1] % 2, (int)figures[col][1] / 2, 0);
                                Vector3 point2 = new Vector3((int)figures[col][i] % 2, (int)figures[col][i] / 2, 0);
                                Vector3 p = Rotate(point - point2, new Vector3(0, 0, 1), MathHelper.ToRadians(rotation + 180), Vector3.Zero);
                                RenderModel(new Vector2(p.X + 0.5f + positionX + oldpos[1].x, p.Y + 0.5f + oldpos[1].y + offY), cubeObj, blockColor[col].diffuse, blockColor[col].specular);
                            }

                        }
                    }
                }
                camera.PopMatrix();
                #endregion
            }
            #region Render next block


            // The preview is drawn at 0.8 scale inside its own pushed matrix, only while a game is
            // running or paused.
            if (gameState == GameState.PLAYING || gameState == GameState.PAUSED)
            {
                camera.PushMatrix();
                camera.Translate(5f, 10.5f, 0f);
                camera.Scale(0.8f, 0.8f, 0.4f);




                if (nextblock > -1)
                {



                    for (int i = 0; i < 4; i++)
                    {
                        // Each preview cell is placed by its offset from the box corner times 0.8
                        // and shifted by the label size and the half box size, which puts the
                        // shape beside the NEXT label.
                        RenderModel(new Vector2(11 + GuiBlockWidth - (nextWidth) * 0.8f + ((((int)figures[nextblock][i] % 2) - minx) * 0.8f), 2 + GuiBlockHeight - nextHeight * 0.8f + ((((int)figures[nextblock][i] / 2) - miny) * 0.8f)), cubeObj, blockColor[nextblock].diffuse, blockColor[nextblock].specular);
                    }
                }

                camera.PopMatrix();
            }

            #endregion
            #region Draw-Text

            spriteBatch.Begin(SpriteSortMode.BackToFront);
            nextText.Draw(gameTime);
            scoreText.Draw(gameTime);
            scorePoints.Draw(gameTime);
            levelText.Draw(gameTime);
            levelPoints.Draw(gameTime);
            lineText.Draw(gameTime);
            linePoints.Draw(gameTime);

            if (gameState == GameState.GAMEOVER)
            {
                // Shown only in even seconds, so the prompt blinks one second on and one second
                // off.
                if (gameTime.TotalGameTime.Seconds % 2 == 0)
                {
                    pressToPlay.Draw(gameTime);
                }
            }

            if (gameState == GameState.PAUSED)
            {
                if (gameTime.TotalGameTime.Seconds % 2 == 0)
                {
                    pauseText.Draw(gameTime);
                }
            }
            spriteBatch.End();
            #endregion

            foreach (Animation anim in animation)
                anim.Render(spriteBatch, GraphicsDevice, camera.ProjectionMatrix, camera.ViewMatrix, camera.WorldMatrix);



            // SpriteBatch leaves its own blend and depth states on the device, so the 3D defaults
            // are restored for the next frame's models.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Matches the push at the start of Draw.
            camera.PopMatrix();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Turns a mouse position into a ray by unprojecting it at depth 0 and 1 with an identity
        /// world, then intersects it with the plane y = 0 using t = -(N·P + D) / (N·dir). The hit
        /// is nearPoint + direction * t; a ray parallel to the plane makes denom 0.
        /// </summary>
        public Vector3 GetPickedPosition(Vector2 mousePosition)
        {

            Vector3 nearsource = new Vector3(mousePosition.X, mousePosition.Y, 0);
            Vector3 farsource = new Vector3(mousePosition.X, mousePosition.Y, 1);

            Vector3 nearPoint = GraphicsDevice.Viewport.Unproject(nearsource, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
            Vector3 farPoint = GraphicsDevice.Viewport.Unproject(farsource, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            Ray pickRay = new Ray(nearPoint, direction);

            Vector3 pos = new Vector3(0, 1, 0);
            Plane plane = new Plane(pos, 0);


            float denom = Vector3.Dot(plane.Normal, pickRay.Direction);
            float t = -(Vector3.Dot(plane.Normal, pickRay.Position) + plane.D) / denom;

            return nearPoint + direction * t;
        }


        /// <summary>
        /// Rotates v by angle in radians about an axis through the origin, using the axis-angle
        /// rotation matrix built by the helpers below, then adds rotationCentre. For v = (1, 0, 0),
        /// axis z and 90 degrees: cos 0, sin 1 and tr 1 give (0, 1, 0).
        /// </summary>
        public static Vector3 Rotate(Vector3 v, Vector3 axis, float angle, Vector3 rotationCentre)
        {
            Vector3 result = new Vector3();

            float tr = t(angle);
            float cos = c(angle);
            float sin = s(angle);

            result.X = rotationCentre.X + (a1(angle, axis, tr, cos) * v.X + a2(angle, axis, tr, sin) * v.Y + a3(angle, axis, tr, sin) * v.Z);
            result.Y = rotationCentre.Y + (b1(angle, axis, tr, sin) * v.X + b2(angle, axis, tr, cos) * v.Y + b3(angle, axis, tr, sin) * v.Z);
            result.Z = rotationCentre.Z + (c1(angle, axis, tr, sin) * v.X + c2(angle, axis, tr, sin) * v.Y + c3(angle, axis, tr, cos) * v.Z);

            return result;
        }
        /// <summary>
        /// tr = 1 - cos multiplies the axis products; c and s are the plain cosine and sine.
        /// </summary>
        static float t(float angle)
        {
            return 1 - (float)Math.Cos(angle);
        }
        static float c(float angle)
        {
            return (float)Math.Cos(angle);
        }
        static float s(float angle)
        {
            return (float)Math.Sin(angle);
        }

        /// <summary>
        /// a1 to a3, b1 to b3 and c1 to c3 are the matrix rows for x, y and z; each entry combines
        /// tr with the axis components and adds cos or a signed sin term.
        /// </summary>
        static float a1(float angle, Vector3 axis, float tr, float cos)
        {
            return tr * axis.X * axis.X + cos;
        }
        static float a2(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.X * axis.Y - sin * axis.Z;
        }
        static float a3(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.X * axis.Z + sin * axis.Y;
        }
        static float b1(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.X * axis.Y + sin * axis.Z;
        }
        static float b2(float angle, Vector3 axis, float tr, float cos)
        {
            return tr * axis.Y * axis.Y + cos;
        }
        static float b3(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.Y * axis.Z - sin * axis.X;
        }
        static float c1(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.X * axis.Z - sin * axis.Y;
        }
        static float c2(float angle, Vector3 axis, float tr, float sin)
        {
            return tr * axis.Y * axis.Z + sin * axis.X;
        }
        static float c3(float angle, Vector3 axis, float tr, float cos)
        {
            return tr * axis.Z * axis.Z + cos;
        }

    }

}
