namespace JetBrains.Annotations
{
    #region annotations
    using System;

    #region class CanBeNullAttribute

    /// <summary>
    /// Indicates that the value of the marked element could be <c>null</c> sometimes,
    /// so checking for <c>null</c> is required before its usage.
    /// If applied to a method, it means that the method can return <c>null</c>.
    /// If applied to a parameter, it means that it can accept null as an argument.
    /// </summary>
    /// <example>
    /// <code>
    /// [CanBeNull] object Test() =&gt; null;
    ///
    /// void UseTest() {
    ///     var p = Test();
    ///     var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter |
        AttributeTargets.Property | AttributeTargets.Delegate |
        AttributeTargets.Field | AttributeTargets.Event,
        AllowMultiple = false)]
    internal sealed class CanBeNullAttribute : Attribute { }

    #endregion
    #region class NotNullAttribute

    /// <summary>
    /// Indicates that the value of the marked element could never be <c>null</c>.
    /// If applied to a method, it means that the method can never return <c>null</c>.
    /// If applied to a parameter, it means that it won't accept <c>null</c> as an argument.
    /// </summary>
    /// <example>
    /// <code>
    /// [CanBeNull]
    /// object Test() { ... }
    /// 
    /// [NotNull]
    /// object UseTest() => Test(); // Warning: Possible 'null' assignment
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | 
        AttributeTargets.Parameter | 
        AttributeTargets.Property | 
        AttributeTargets.Delegate |
        AttributeTargets.Field |
        AttributeTargets.Event,
        AllowMultiple = false)]
    internal sealed class NotNullAttribute : Attribute { }

    #endregion
    #region class ItemNotNullAttribute

    /// <summary>
    /// Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
    /// and Lazy classes to indicate that the value of a collection item, of the Task.Result property
    /// or of the Lazy.Value property can never be <c>null</c>.
    /// </summary>
    /// <example>
    /// <code>
    /// [ItemNotNull]
    /// IEnumerable&lt;string&gt; Test() { ... }
    /// 
    /// var list = new List&lt;string&gt; { "foo", "bar" };
    /// list.AddRange(Test()); // No warning is produced for converting 'IEnumerable&lt;string!&gt;!'
    ///                        // to 'IEnumerable&lt;string?&gt;!' because of the ItemNotNull annotation
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Parameter |
        AttributeTargets.Field |
        AttributeTargets.Property |
        AttributeTargets.Delegate,
        AllowMultiple = false)]
    internal sealed class ItemNotNullAttribute : Attribute { }

    #endregion
    #region class ItemCanBeNullAttribute

    /// <summary>
    /// Opposite to <see cref="ItemNotNullAttribute" />.
    /// Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
    /// and Lazy classes to indicate that the value of a collection item, of the Task.Result property
    /// or of the Lazy.Value property can be <c>null</c>.
    /// </summary>
    /// <example>
    /// <code>
    /// [ItemCanBeNull]
    /// IEnumerable&lt;string&gt; Test() { ... }
    /// 
    /// void UseTest() {
    ///     var list = new List&lt;string&gt;();
    ///     foreach (var s in Test()) // Warning: Possible 'null' assignment
    ///         list.Add(s);
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Parameter |
        AttributeTargets.Field |
        AttributeTargets.Property |
        AttributeTargets.Delegate,
        AllowMultiple = false)]
    internal sealed class ItemCanBeNullAttribute : Attribute { }

    #endregion
    #region class InvokerParameterNameAttribute

    /// <summary>
    /// Indicates that parameter value is used as invoker name in an invocation expression.
    /// </summary>
    /// <example>
    /// <code>[Pure]
    /// private static object Method([InvokerParameterName] string parameterName) =&gt; null;
    /// 
    /// [return: NotNull]
    /// public static T Get&lt;T&gt;([InvokerParameterName]string parameterName) =&gt; default(T);
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class InvokerParameterNameAttribute : Attribute { }

    #endregion
    #region class NoEnumerationAttribute

    /// <summary>
    /// Indicates that IEnumerable passed as a parameter is not enumerated and thus has no side effects like variable modification or other state changes.
    /// </summary>
    /// <example>
    /// <code>
    /// void TestMethod() {
    ///		var list = new List&lt;string&gt; { "a" };
    /// 
    ///		// Warning: Possible multiple enumeration of IEnumerable
    ///		Method(list, list);
    /// 
    ///		new List&lt;int&gt; { 1 }.HasCountWithoutEnumeration(list);
    ///	}
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Parameter,
        AllowMultiple = false)]
    internal sealed class NoEnumerationAttribute : Attribute { }

    #endregion
    #endregion
}
