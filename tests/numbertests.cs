/*
 * Pins how tcp.numshort writes money figures: at most two decimals, and K, M, T or q suffixes for
 * larger amounts, with the thresholds fixed by the cases below.
 */
using UnityEngine;
using Xunit;

public class numbertests
{
    [Fact]
    public void money_figures_are_shortened()
    {
        // A fresh engine state is needed before a tcp object is attached to a new GameObject.
        engine.reset();
        tcp t = (tcp)new GameObject("tcp").AddComponent(typeof(tcp));
        Assert.Equal("42", t.numshort(42));
        Assert.Equal("12.35", t.numshort(12.3456));
        Assert.Equal("0.5K", t.numshort(500));
        Assert.Equal("1.23K", t.numshort(1234.5));
        Assert.Equal("2.5M", t.numshort(2500000));
        Assert.Equal("7T", t.numshort(7e9));
        Assert.Equal("3q", t.numshort(3e12));
        Assert.Equal("-1.5K", t.numshort(-1500));
        Assert.Equal("0", t.numshort(0));
    }
}
