/*
 * Draws a circle texture 45 units above a soldier's head through the custom "effects/pie" shader.
 * The Angle value is fed to the shader's g_fTimer01 parameter, and the PieEffect texture is bound
 * to texture slot 1. LoadContent must run before Draw, because Draw uses the effect, both textures
 * and the graphics device stored there. Draw does nothing while Visible is false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Graphics
{
	public class Pie2D
	{
		private Vector2 position;
		private float angle;
		private Game game;
		private float rotation = 0f;
		private bool isCentered = true;
		private float radius = 10f;

		public bool Visible = false;
		private BasicEffect be;
		private Matrix projectionMatrix;
		private Matrix viewMatrix;
		private Effect Pie;
		private GraphicsDevice graphics;

		private Soldier Soldier;

		public float Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		public bool IsCentered
		{
			get { return isCentered; }
			set { isCentered = value; }
		}

		public float Radius
		{
			get { return radius; }
			set { radius = value; }
		}

		public float Angle
		{
			get { return angle; }
			set { angle = value; }
		}

		private Texture2D texture;
		private Texture2D circle;
		private float timer = 0;
		private float size = .97f;
		private float alpha = 0;

		public Pie2D(Game game, float angle, Soldier soldier)
		{
			this.game = game;
			this.angle = angle;
			Soldier = soldier;
		}

		public void LoadContent(ContentManager Content)
		{
			viewMatrix = Matrix.CreateLookAt(
				new Vector3(0.0f, 0.0f, 1.0f),
				Vector3.Zero, Vector3.Up);
			PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
			projectionMatrix = Matrix.CreateOrthographicOffCenter(
				0, GlobalShare.NativeResolution.X,
				GlobalShare.NativeResolution.Y, 0,
				1, 50f);

			be = new BasicEffect(game.GraphicsDevice);

			graphics = game.GraphicsDevice;
			Pie = Content.Load<Effect>("effects/pie");
			texture = Content.Load<Texture2D>("Textures/misc/PieEffect");
			circle = Content.Load<Texture2D>("Textures/misc/circle");
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			if (Visible)
			{
				
				// Immediate mode sends each draw as it is issued, so the pie pass applied after
				// Begin is in effect for the circle draw. The camera matrix places the circle in
				// world space.
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, GlobalShare.Camera.CameraMatrix);
				
				// Slot 1 is set while the batch is open so the shader can sample PieEffect
				// alongside the circle.
				graphics.Textures[1] = texture;

				
				position = Soldier.Head.WorldPosition;

				position.Y -= 45;
				
				Pie.Parameters["g_color"].SetValue(Color.White.ToVector4());
				Pie.Parameters["g_fTimer01"].SetValue(angle);
				Pie.Techniques[0].Passes[0].Apply();

				Color c = new Color(1, 1, 1, alpha);

				// Drawn with a white tint at scale 0.97 around origin (16,16).
				spriteBatch.Draw(circle, position, null, Color.White, 0, new Vector2(16, 16), size, 0, 0);

				spriteBatch.End();
            
          
			}
        }
    }
}
