/*
 * Wraps a struct in a class so holders share one mutable copy.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class BoxStruct<T> where T : struct
{
    public T v;
    public BoxStruct(T v) { this.v = v; }
}
