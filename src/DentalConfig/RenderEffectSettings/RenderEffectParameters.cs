/*
 * Typed, named parameters for render effects, each subclass holding one kind of value (colour,
 * number, text, vector or list) in public fields that XmlSerializer and binary serialization can
 * store. SetValueFrom copies only the value from another parameter of the same subclass and leaves
 * ShortName as it is, while Clone copies the whole object, name included. Scalar subclasses rely
 * on the shallow MemberwiseClone of the base class. The two list subclasses override both methods
 * so that no two parameters ever share one list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DentalConfig
{
    /// <summary>
    /// One named render-effect parameter; SetValueFrom copies the value only, Clone makes a deep copy.
    /// </summary>
    [Serializable]
    public abstract class AGenericParameterBase
    {
        /// <summary>
        /// XmlSerializer stores this as an attribute of the parameter's element rather than as a
        /// child element.
        /// </summary>
        [XmlAttribute]
        public string ShortName { get; set; }

        /// <summary>
        /// Implementations cast other to their own type, so a parameter of another subclass throws
        /// InvalidCastException and null throws NullReferenceException.
        /// </summary>
        public abstract void SetValueFrom(AGenericParameterBase other);

        public virtual object Clone()
        {
            // A shallow copy is enough where every field is a value type or an immutable string;
            // reference fields would be shared with the original.
            return MemberwiseClone();
        }
    }

    [Serializable]
    public class ColorParameter : AGenericParameterBase
    {
        public Color Value;

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Value = ((ColorParameter)other).Value;
        }
    }

    [Serializable]
    public class DoubleParameter : AGenericParameterBase
    {
        public double Value;

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Value = ((DoubleParameter)other).Value;
        }
    }

    [Serializable]
    public class IntParameter : AGenericParameterBase
    {
        public int Value;

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Value = ((IntParameter)other).Value;
        }
    }

    [Serializable]
    public class TextParameter : AGenericParameterBase
    {
        public string Value;

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Value = ((TextParameter)other).Value;
        }
    }

    [Serializable]
    public class Vec3Parameter : AGenericParameterBase
    {
        public double x, y, z;

        /// <summary>
        /// XmlSerializer uses this parameterless constructor to create instances; x, y and z then
        /// start at 0.
        /// </summary>
        public Vec3Parameter()
        {
        }

        public Vec3Parameter(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Vec3Parameter v = (Vec3Parameter)other;
            x = v.x;
            y = v.y;
            z = v.z;
        }
    }

    [Serializable]
    public class Vec4Parameter : AGenericParameterBase
    {
        public double x, y, z, w;

        public Vec4Parameter()
        {
        }

        public Vec4Parameter(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Vec4Parameter v = (Vec4Parameter)other;
            x = v.x;
            y = v.y;
            z = v.z;
            w = v.w;
        }
    }

    [Serializable]
    public class ColorListParameter : AGenericParameterBase
    {
        public List<Color> Values = new List<Color>();

        public override void SetValueFrom(AGenericParameterBase other)
        {
            // The elements are copied into a new list, so later edits to either parameter's list
            // do not show in the other.
            Values = new List<Color>(((ColorListParameter)other).Values);
        }

        public override object Clone()
        {
            ColorListParameter c = (ColorListParameter)base.Clone();
            // base.Clone copied only the reference to Values, so the copy gets its own list here;
            // without this, both objects would edit one list.
            c.Values = new List<Color>(Values);
            return c;
        }
    }

    [Serializable]
    public class DoubleListParameter : AGenericParameterBase
    {
        public List<double> Values = new List<double>();

        public override void SetValueFrom(AGenericParameterBase other)
        {
            Values = new List<double>(((DoubleListParameter)other).Values);
        }

        public override object Clone()
        {
            DoubleListParameter c = (DoubleListParameter)base.Clone();
            c.Values = new List<double>(Values);
            return c;
        }
    }
}
