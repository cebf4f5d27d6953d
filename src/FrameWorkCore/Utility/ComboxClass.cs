/*
 * Generic classes that hold four to ten values of independent types in plain read/write properties
 * named v1, v2 and so on, each backed by its own private field. The four-, five- and six-value
 * classes stand alone. Each class from seven to ten values instead derives from the one with one
 * fewer value and adds a single field and property. A ten-value instance therefore carries v1 to
 * v6 from the six-value class and v7 to v10 from each level above it. Nothing is set by a
 * constructor, and every slot stays at default(T) until assigned.
 */
using System;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4>
    {
        /// <summary>
        /// Unassigned slots read as default(T): null for reference types, 0 for numeric types,
        /// false for bool.
        /// </summary>
        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;

        public T1 v1
		{
            get { return _v1; }
            set { _v1 = value; }
        }
		public T2 v2
		{
            get { return _v2; }
            set { _v2 = value; }
        }
		public T3 v3
		{
            get { return _v3; }
            set { _v3 = value; }
        }
		public T4 v4
		{
            get { return _v4; }
            set { _v4 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5>
    {
        /// <summary>
        /// This five-value class is not derived from the four-value one, so an instance cannot be
        /// passed where a four-value object is expected.
        /// </summary>
        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;
        private T5 _v5;

        public T1 v1
		{
            get { return _v1; }
            set { _v1 = value; }
        }
		public T2 v2
		{
            get { return _v2; }
            set { _v2 = value; }
        }
		public T3 v3
		{
            get { return _v3; }
            set { _v3 = value; }
        }
		public T4 v4
		{
            get { return _v4; }
            set { _v4 = value; }
        }
		public T5 v5
		{
            get { return _v5; }
            set { _v5 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5,T6>
    {
        /// <summary>
        /// This six-value class is the root of the inheritance chain used by the seven- to
        /// ten-value classes.
        /// </summary>
        private T1 _v1;
        private T2 _v2;
        private T3 _v3;
        private T4 _v4;
        private T5 _v5;
        private T6 _v6;

        public T1 v1
		{
            get { return _v1; }
            set { _v1 = value; }
        }
		public T2 v2
		{
            get { return _v2; }
            set { _v2 = value; }
        }
		public T3 v3
		{
            get { return _v3; }
            set { _v3 = value; }
        }
		public T4 v4
		{
            get { return _v4; }
            set { _v4 = value; }
        }
		public T5 v5
		{
            get { return _v5; }
            set { _v5 = value; }
        }
		public T6 v6
		{
            get { return _v6; }
            set { _v6 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5,T6,T7>:ComboxClass<T1,T2,T3,T4,T5,T6>
    {
        /// <summary>
        /// Only the seventh value lives here; v1 to v6 come from the base class. An instance can be
        /// used wherever the six-value class with the same first six type arguments is expected.
        /// </summary>
        private T7 _v7;

		public T7 v7
		{
            get { return _v7; }
            set { _v7 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5,T6,T7,T8>:ComboxClass<T1,T2,T3,T4,T5,T6,T7>
    {
        private T8 _v8;

		public T8 v8
		{
            get { return _v8; }
            set { _v8 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5,T6,T7,T8,T9>:ComboxClass<T1,T2,T3,T4,T5,T6,T7,T8>
    {
        private T9 _v9;

		public T9 v9
		{
            get { return _v9; }
            set { _v9 = value; }
        }
    }

    /// <summary>
    /// 键值类型
    /// </summary>
    [Serializable]
    public class ComboxClass<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10>:ComboxClass<T1,T2,T3,T4,T5,T6,T7,T8,T9>
    {
        private T10 _v10;

		public T10 v10
		{
            get { return _v10; }
            set { _v10 = value; }
        }
    }
}
