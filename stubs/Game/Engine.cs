/*
 * Stand-in for the Unity engine that the game runs on: only the members that the mod, the
 * NiceBillTab stand-in and the host example call. It renders nothing: a texture draw prints one
 * line with the texture's name and its rectangle.
 */
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Setting xMin moves the left edge and keeps the right edge where it was.
        public float xMin
        {
            get => x;
            set { width += x - value; x = value; }
        }

        public float xMax => x + width;

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < y + height;

        public override string ToString() => $"({x}, {y}, {width}, {height})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class Texture
    {
        public string name;
    }

    public class Texture2D : Texture
    {
    }

    public enum EventType { Repaint, MouseDown, Used }

    /// <summary>
    /// The host sets the current event for each frame: a repaint, or a mouse-down at a point.
    /// </summary>
    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition = new Vector2(-1f, -1f);

        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image) => Console.WriteLine($"texture {image?.name} {position}");
    }
}
