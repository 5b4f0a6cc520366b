/*
 * Holds world, view and projection matrices for 3D drawing, plus stacks of saved copies. The
 * constructor only stores the window, position and target, so SetSTDCamera must run before the
 * matrices are used. Rotate and Scale rebuild the world matrix around its current translation, so
 * each call discards any earlier rotation or scale. Translate only adds to the translation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Shared
{
    class Camera
    {
        public Matrix ViewMatrix;
        public Matrix ProjectionMatrix;
        public Matrix WorldMatrix;

        GraphicsDevice graphicsDevice;
        GameWindow Window;

        Vector3 CameraPosition;
        Vector3 CameraTarget;

        public void SetSTDCamera()
        {
            // The aspect ratio is client width over height, so 800x600 gives 1.333. The near and
            // far planes are 0.1 and 1000, and the world matrix built below is the identity at the
            // origin.
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
     MathHelper.ToRadians(60), (float)Window.ClientBounds.Width / Window.ClientBounds.Height, 0.1f, 1000);

            ViewMatrix =
                Matrix.CreateLookAt(CameraPosition, CameraTarget,
                    Vector3.Up);


            WorldMatrix =
              Matrix.CreateWorld(new Vector3(0, 0, 0),
              Vector3.Forward, Vector3.Up);
        }

        Stack<Matrix> viewmatrix = new Stack<Matrix>();
        Stack<Matrix> projectmatrix = new Stack<Matrix>();
        Stack<Matrix> worldmatrix = new Stack<Matrix>();

        public Camera(GameWindow Window, GraphicsDevice gfx, Vector3 CameraPosition, Vector3 CameraTarget)
        {
            graphicsDevice = gfx;
            this.CameraPosition = CameraPosition;
            this.CameraTarget = CameraTarget;
            this.Window = Window;
        }


        /// <summary>
        /// Push and PopMatrix must be paired, because popping with nothing pushed throws on the
        /// empty stacks.
        /// </summary>
        public void PushMatrix()
        {
            worldmatrix.Push(WorldMatrix);
            viewmatrix.Push(ViewMatrix);
            projectmatrix.Push(ProjectionMatrix);
        }

        public void PopMatrix()
        {
            WorldMatrix = worldmatrix.Pop();
            ViewMatrix = viewmatrix.Pop();
            ProjectionMatrix = projectmatrix.Pop();
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }
        public void Rotate(Vector3 axes)
        {
            // Angles are in degrees, with X as yaw, Y as pitch and Z as roll.
            WorldMatrix =
                Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(axes.X), MathHelper.ToRadians(axes.Y), MathHelper.ToRadians(axes.Z)) *
                Matrix.CreateTranslation(WorldMatrix.Translation);  
        }

        public void Scale(float scale)
        {
            Scale(scale, scale, scale);
        }
        public void Scale(float x, float y, float z)
        {
            WorldMatrix =
               Matrix.CreateScale(new Vector3(x, y, z)) *
               Matrix.CreateTranslation(WorldMatrix.Translation);
        }

        public void Translate(float x, float y, float z)
        {
            WorldMatrix.Translation += new Vector3(x,y,z);
        }
    }
}
