/*
 * Holds a global static map from each registered type to an expression tree that yields a string.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

public class LeakTracker
{
    public static Dictionary<Type, Expression<Func<string>>> RegisteredLeakers = new Dictionary<Type,System.Linq.Expressions.Expression<System.Func<string>>> ();

    
}
