/*
 * Plain data holders: a controller/action key, that key extended with reflection data about a
 * type's method, and an index paired with a value.
 */
using System;
using System.Reflection;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models
{
    /// <summary>
    /// Controller,Action Key
    /// </summary>
    public class HandlerKeyView
    {
        public string Controller { set; get; }

        public string Action { set; get; }

        public override string ToString()
        {
            // Joins the parts with an underscore, so Controller "Order" and Action "Get" give
            // "Order_Get"; a null part becomes empty.
            return Controller + "_" + Action;
        }
    }


    public class HandlerEndMap : HandlerKeyView
    {
        public HandlerEndMap() { }

        public Type Type { get; set; }

        
        public MethodInfo Method { get; set; }

        public ParameterInfo[] Parames { set; get; }

        public Type RetrunType { get; set; }

        public bool IsVoid { set; get; }

        public int[] ByRefIndexs { get; set; }
    }


    public class ParamRefView
    {
        public int Index { set; get; }

        public object Value { get; set; }
    }

}
