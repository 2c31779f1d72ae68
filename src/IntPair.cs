/*
 * A serializable pair of ints built on Pair<int>, used for values such as
 * ExplicitItemSprite.RenderSize.
 */
using System;

[Serializable]
public class IntPair : Pair<int>
{
    public IntPair(int first, int second) : base(first, second)
    { }
}
