/*
 * Computes opening width and height from whatever Opening and Axes were last handed to
 * AssignTarget, so that call must come before GetWidth or GetHeight. Height is either a fixed
 * value or a fraction of the opening's wall internal height, and width is either fixed or a ratio
 * of that height. The nested types carry the serialized axis settings and the min, max and current
 * values for each dimension.
 */
using UnityEngine;
using System;

public static class SizeEvaluator
{
    /// <summary>
    /// Static state shared by every caller: each AssignTarget call replaces the targets that all
    /// later calls read.
    /// </summary>
    private static Opening opening;

    private static Axes axes;
    private static ObjectInfo objectInfo;

    public static void AssignTarget(Opening targetOpening, Axes targetdata)
    {
        opening = targetOpening;
        axes = targetdata;
    }

    public static float GetWidth()
    {
        var protocol = axes.horizontal.protocol;
        var value = axes.horizontal.value;

        if (protocol == SIZE_PROTOCOL.RATIO_FROM_OTHER)
        {
            // Example: door axes with width ratio 0.4 and height ratio 0.8 on a wall 2.5 high give
            // height 2.0 and width 0.8.
            return GetHeight() * value;
        }
        else if (axes.horizontal.protocol == SIZE_PROTOCOL.DEFAULT)
        {
            return value;
        }

        // RATIO_FROM_WALL is not handled for width, so it throws.
        throw new InvalidOperationException("Invalid Sizing for Width, Implement expected behavior");
    }

    public static float GetHeight()
    {
        var protocol = axes.vertical.protocol;
        var value = axes.vertical.value;

        if (protocol == SIZE_PROTOCOL.RATIO_FROM_WALL)
        {
            return opening.wall.internalHeight * value;
        }
        else if (protocol == SIZE_PROTOCOL.DEFAULT)
        {
            return value;
        }

        // RATIO_FROM_OTHER on the vertical axis throws as well, which also keeps GetWidth and
        // GetHeight from calling each other without end.
        throw new InvalidOperationException("Invalid Sizing for Height, Implement expected behavior");
    }


    /// <summary>
    /// Replaces only the opening; the axes from the previous two-argument call stay in use.
    /// </summary>
    public static void AssignTarget(Opening target)
    {
        opening = target;
    }

    public static void AssignTarget(ObjectInfo target)
    {
        objectInfo = target;
    }

    /// <summary>
    /// Meter suffix with a leading space, for appending after a number.
    /// </summary>
    public static string UNIT_METER = " m";

    public class Size
    {
        public string key { get; set; }
        public float value { get; set; }
        public float min { get; set; }
        public float max { get; set; }

        public static Size CreateSize(SIZE key, float value, float min, float max)
        {
            var size = new Size();
            // The key is stored as the enum name, so SIZE.WIDTH becomes "WIDTH".
            size.key = key.ToString();
            size.value = value;
            size.min = min;
            size.max = max;

            return size;
        }
    }

    /// <summary>
    /// Holds one Size per dimension; each Create method replaces that entry with a new Size.
    /// </summary>
    public class SizeProperty
    {
        public Size height { get; set; }
        public Size width { get; set; }
        public Size depth { get; set; }
        public Size top { get; set; }
        public Size bottom { get; set; }
        public Size left { get; set; }
        public Size right { get; set; }
        public Size plasterDimension { get; set; }

        public void CreateHeight(SIZE key, float value, float min, float max)
        {
            height = Size.CreateSize(key, value, min, max);
        }

        public void CreateWidth(SIZE key, float value, float min, float max)
        {
            width = Size.CreateSize(key, value, min, max);
        }

        public void CreateDepth(SIZE key, float value, float min, float max)
        {
            depth = Size.CreateSize(key, value, min, max);
        }

        public void CreateTop(SIZE key, float value, float min, float max)
        {
            top = Size.CreateSize(key, value, min, max);
        }

        public void CreateBottom(SIZE key, float value, float min, float max)
        {
            bottom = Size.CreateSize(key, value, min, max);
        }

        public void CreateLeft(SIZE key, float value, float min, float max)
        {
            left = Size.CreateSize(key, value, min, max);
        }

        public void CreateRight(SIZE key, float value, float min, float max)
        {
            right = Size.CreateSize(key, value, min, max);
        }

        public void CreatePlasterDimension(SIZE key, float value, float min, float max)
        {
            plasterDimension = Size.CreateSize(key, value, min, max);
        }
    }

    [Serializable]
    public sealed class Axes
    {
        /// <summary>
        /// Vertical is a fraction of the wall height and horizontal a multiple of that height,
        /// matching the two cases GetHeight and GetWidth resolve.
        /// </summary>
        public static Axes CreateDoorAxes(float widthFromHeightRatio, float heightRatioFromWall)
        {
            return new Axes() { _vertical = new SizeComponent(heightRatioFromWall, SIZE_PROTOCOL.RATIO_FROM_WALL), _horizontal = new SizeComponent(widthFromHeightRatio, SIZE_PROTOCOL.RATIO_FROM_OTHER) };
        }

        public static Axes CreateDefaultAxes(float defaultWidth, float defaultHeight)
        {
            return new Axes() { _vertical = new SizeComponent(defaultHeight, SIZE_PROTOCOL.DEFAULT), _horizontal = new SizeComponent(defaultWidth, SIZE_PROTOCOL.DEFAULT) };
        }

        [SerializeField]
        private SizeComponent _horizontal;
        [SerializeField]
        private SizeComponent _vertical;

        internal SizeComponent horizontal
        {
            get { return _horizontal; }
        }

        internal SizeComponent vertical
        {
            get { return _vertical; }
        }
    }

    /// <summary>
    /// Fields are private with getters only, so after construction a component changes only through
    /// Unity serialization.
    /// </summary>
    [Serializable]
    internal class SizeComponent
    {
        [SerializeField]
        private float _value;
        [SerializeField]
        private SIZE_PROTOCOL _protocol;

        public float value
        {
            get { return _value; }
        }

        public SIZE_PROTOCOL protocol
        {
            get { return _protocol; }
        }

        internal SizeComponent(float value, SIZE_PROTOCOL protocol)
        {
            _value = value;
            _protocol = protocol;
        }
    }

    internal enum SIZE_PROTOCOL
    {
        DEFAULT,
        RATIO_FROM_WALL,
        RATIO_FROM_OTHER,
    }

    public enum SIZE
    {
        WIDTH,
        HEIGHT,
        DEPTH,
        TOPDISTANCE,
        BOTTOMDISTANCE,
        LEFTSIDEDISTANCE,
        RIGHTSIDEDISTANCE,
        PLASTERDIMENSION,
        NONE
    }
}
