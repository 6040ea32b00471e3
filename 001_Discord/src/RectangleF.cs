/*
 * Float rectangle used for hit tests, which caches its right and bottom edges so the overlap test
 * needs no additions.
 */
using Microsoft.Xna.Framework;

namespace Discord
{
public struct RectangleF
{
    float X;
    float Y;
    /// <summary>
    /// Right and Bottom are position plus size; the _X and _Y setters recompute them so a moved
    /// rectangle keeps its size.
    /// </summary>
    float Bottom;
    float Right;
    public float Width;
    public float Height;
    public RectangleF(float x, float y, float width, float height)
    {
       X = x;
       Y = y;
       Width = width;
       Height = height;
       Right = width + x;
       Bottom = height + y;
    }

    public RectangleF(Vector2 position, Vector2 WidthHieght)
    {
        X = position.X;
        Y = position.Y;
        Width = WidthHieght.X;
        Height = WidthHieght.Y;
        Right = WidthHieght.X + position.X;
        Bottom = WidthHieght.Y + position.Y;
    }

    public float _Right { get { return Right; } }
    public float _Bottom { get { return Bottom; } }
    public float _X 
    { 
        get 
        { 
          return X; 
        } 
        set 
        {
            X = value;
            Right = Width + X;
        }
    }
    public float _Y 
    { 
        get 
        {
            return Y; 
        }
        set 
        { 
            Y = value;
            Bottom = Height + Y;
        }
    }

    /// <summary>
    /// Edges are inclusive: spans of X 0–10 and 10–20 count as intersecting because 10 &lt; 10 is
    /// false.
    /// </summary>
    public static bool RectangleIntersects(RectangleF rect1, RectangleF rect2)
    {
        return !(rect1._Y > rect2._Bottom || rect1._Bottom < rect2._Y || rect1._X > rect2._Right || rect1._Right < rect2._X);
    }

  }
}
