/*
 * The methods have empty bodies and never invoke the delegates passed in, so a call does nothing
 * at run time beyond evaluating its arguments.
 */
using System.Linq.Expressions;

namespace Seldalia.InspectorApi;

public static class Marker
{
    public static void Properties<T>(Func<T, object?[]> exec) {
    }

    public static void Properties<T>(Func<T, object?[][]> exec) {
    }
    
    public static void Properties<T>(
        Func<T, object?[]> exec, 
        Func<T, object?[]> exec1) {
    }

    public static void Properties<T>(
        Func<T, object?[]> exec, 
        Func<T, object?[]> exec1, 
        Func<T, object?[]> exec2) {
    }

    public static void Class<T>() {
    }
    
    public static void Classes<T1, T2>() 
    {
    }

    public static void Classes<T1, T2, T3>() 
    {
    }
    
    public static void Classes<T1, T2, T3, T4>() 
    {
    }
}
