/*
 * Batches coloured 2D vertices into a fixed 500-vertex array and draws them with
 * DrawUserPrimitives through a BasicEffect whose projection maps viewport pixels, origin top-left,
 * Y down. Calls go Begin, any number of AddVertex, then End; Begin fixes the primitive type,
 * either LineList or TriangleList, and applies the effect pass. AddVertex flushes early whenever
 * starting another primitive could overflow the array, and End flushes the rest. Update replaces
 * the World matrix with a camera matrix; it takes effect at the next Begin, where the pass is
 * applied.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Graphics {

	public class PrimitiveBatch : IDisposable {

		private const int DefaultBufferSize = 500;

		private readonly BasicEffect basicEffect;
		private readonly GraphicsDevice device;
		private bool hasBegun;
		private bool isDisposed;
		private int numVertsPerPrimitive;
		private int positionInBuffer;
		private PrimitiveType primitiveType;
		private VertexPositionColor[] vertices = new VertexPositionColor[DefaultBufferSize];
		/// <summary>
		/// Starts at -2 and grows by four for each segment GetTriangleStrip builds.
		/// </summary>
		private int triangleCount = -2;

		public PrimitiveBatch(GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
			}

			device = graphicsDevice;
			// Viewport size is read once here, so the projection does not follow later viewport
			// changes.
			basicEffect = new BasicEffect(graphicsDevice) {
				VertexColorEnabled = true,
				TextureEnabled = false,
				DiffuseColor = Vector3.One,
				World = Matrix.Identity,
				Projection = Matrix.CreateOrthographicOffCenter( 0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, 0, 0, 1)
			};
		}

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Update(Matrix CameraMatrix) {
			basicEffect.World = CameraMatrix;
		}

		/// <summary>
		/// Only the explicit Dispose path frees the effect, and repeated calls do nothing once
		/// isDisposed is set.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing && !isDisposed) {
				if (basicEffect != null) basicEffect.Dispose();
				isDisposed = true;
			}
		}

		#endregion IDisposable Members

		#region Public Methods

		public void Begin(PrimitiveType primitiveType) {
			if (hasBegun) {
				throw new InvalidOperationException("End must be called before Begin can be called again.");
			}

			this.primitiveType = primitiveType;
			numVertsPerPrimitive = NumVertsPerPrimitive( primitiveType);
			basicEffect.VertexColorEnabled = true;
			basicEffect.CurrentTechnique.Passes[0].Apply();
			hasBegun = true;
		}

		public void AddVertex(Vector2 vertex, Color color) {
			if (!hasBegun) {
				throw new InvalidOperationException("Begin must be called before AddVertex can be called.");
			}

			// Flushes only at a primitive boundary, so a primitive is never split. For LineList,
			// at 498 vertices 498 + 2 >= 500, so at most 498 go out per flush; for TriangleList
			// the limit is also 498, or 166 triangles.
			if (((positionInBuffer % numVertsPerPrimitive) == 0) && ((positionInBuffer + numVertsPerPrimitive) >= vertices.Length)) {
				Flush();
			}

			vertices[positionInBuffer].Position = new Vector3(vertex, 0);
			vertices[positionInBuffer].Color = color;
			positionInBuffer++;
		}

		/// <summary>
		/// For each pair of neighbouring points, takes the unit direction back to the previous
		/// point and crosses it with Z for a perpendicular in the XY plane, then offsets both
		/// points by thickness on each side. That gives four vertices per segment, all in the first
		/// point's colour. Fewer than two points give an empty list.
		/// </summary>
		private List<VertexPositionColor> GetTriangleStrip(VertexPositionColor[] points, float thickness) {
			Vector3 lastpoint = Vector3.Zero;
			List<VertexPositionColor> final = new List<VertexPositionColor>();
			for (int i = 0; i < points.Length; i++) {
				if (i == 0) {
					lastpoint = points[i].Position;
				} else {
					Vector3 tan = lastpoint - points[i].Position;
					tan.Normalize();
					Vector3 normal = Vector3.Cross(tan, Vector3.UnitZ);
					normal.Normalize();
					//calculate the 4 vertices that make two triangles
					Vector3 v1 = lastpoint + normal * thickness; triangleCount++;
					Vector3 v2 = lastpoint - normal * thickness; triangleCount++;
					Vector3 v3 = points[i].Position + normal * thickness; triangleCount++;
					Vector3 v4 = points[i].Position - normal * thickness; triangleCount++;

					//add the vertices to the list that will be
					//drawn with PrimitiveType.TriangleList

					final.Add(new VertexPositionColor(v1, points[0].Color));
					final.Add(new VertexPositionColor(v2, points[0].Color));
					final.Add(new VertexPositionColor(v3, points[0].Color));
					final.Add(new VertexPositionColor(v4, points[0].Color));
					lastpoint = points[i].Position;
				}
			}
			return final;
		}

		public void End() {
			if (!hasBegun) {
				throw new InvalidOperationException("Begin must be called before End can be called.");
			}
			Flush();
			hasBegun = false;
		}

		#endregion Public Methods

		// performs the actual drawing request
		private void Flush() {
			if (!hasBegun) {
				throw new InvalidOperationException("Begin must be called before Flush can be called.");
			}

			if (positionInBuffer == 0) {
				return;
			}

			// Integer division drops a trailing incomplete primitive: in LineList, 5 vertices draw
			// 2 lines, and the fifth vertex is discarded when the position resets.
			int primitiveCount = positionInBuffer / numVertsPerPrimitive;
			device.DrawUserPrimitives(primitiveType, vertices, 0, primitiveCount);
			positionInBuffer = 0;
		}

		/// <summary>
		/// Only lines and triangle lists are supported; any other type makes Begin throw.
		/// </summary>
		private static int NumVertsPerPrimitive(PrimitiveType primitive) {
			int numVertsPerPrimitive;
			switch (primitive) {
				case PrimitiveType.LineList:
					numVertsPerPrimitive = 2;
					break;

				case PrimitiveType.TriangleList:
					numVertsPerPrimitive = 3;
					break;

				default:
					throw new InvalidOperationException("primitive is not valid");
			}

			return numVertsPerPrimitive;
		}
	}
}
