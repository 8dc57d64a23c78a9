using System;

namespace Prinonia.Controls.Annotations
{
    /// <summary>
    /// Indicates that the value of the marked element could never be <c>null</c>
    /// </summary>
    /// <example><code>
    /// [NotNull]
    /// public object Foo()
    /// {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code></example>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
      AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the value of the marked element must be localized for current culture
    /// </summary>
    /// <example><code>
    /// [LocalizationRequired]
    /// public class Foo
    /// {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of <see cref="LocalizationRequiredAttribute"/>
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }
        /// <summary>
        /// The parameterless constructor passes true here, so a bare [LocalizationRequired] means
        /// localization is required.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }
        /// <summary>
        /// Read-only after construction. It tells whether the marked element must be localized.
        /// </summary>
        public bool Required { get; }
    }

    /// <summary>
    /// Indicates that the value of the marked type (or its derivatives)
    /// cannot be compared using '==' or '!=' operators and Equals()
    /// should be used instead. However, using '==' or '!=' for comparison
    /// with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// 
    /// class UsesNoEquality
    /// {
    ///   public void Test()
    ///   {
    ///     var ca1 = new NoEquality();
    ///     var ca2 = new NoEquality();
    ///     if (ca1 != null) // OK
    ///     {
    ///       bool condition = ca1 == ca2; // Warning
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example>
    /// [BaseTypeRequired(typeof(IComponent))] // Specify requirement
    /// public class ComponentAttribute : Attribute {}
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Types marked with the attribute this is applied to must implement or inherit baseType.
        /// It is itself restricted to attribute classes.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }
        /// <summary>
        /// Set only in the constructor, so it keeps whatever type was passed there.
        /// </summary>
        [NotNull]
        public Type BaseType { get; }
    }

    /// <summary>
    /// Indicates that the marked parameter is an input parameter which is fully enumerated when method returns.
    /// </summary>
    /// <example><code>
    /// public sealed class CategoryView<T>
    /// {
    ///   public CategoryView([InstantHandle] IEnumerable<T> categories)
    ///   {
    ///     Categories = categories.ToArray();
    ///   }
    ///   public T[] Categories { get; }
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method is pure, i.e. it does not make any visible state changes.
    /// </summary>
    /// <example><code>
    /// [Pure]
    /// private int Multiply(int x, int y)
    /// {
    ///   return x * y;
    /// }
    /// 
    /// public void Foo()
    /// {
    ///   const int a = 2, b = 2;
    ///   Multiply(a, b); // Warning: Return value of pure method is not used
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>
    /// Can be placed on methods only, and it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple on this attribute lets one target declare several format strings. The
        /// string is stored as given, without checks.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Stores the format string unchanged. Several instances may be applied to the same
        /// assembly, property or field.
        /// </summary>
        public AspMvcAreaPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Stores the format string unchanged. Several instances may be applied to the same
        /// assembly, property or field.
        /// </summary>
        public AspMvcAreaViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Stores the format string unchanged. Several instances may be applied to the same
        /// assembly, property or field.
        /// </summary>
        public AspMvcMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Stores the format string unchanged. Several instances may be applied to the same
        /// assembly, property or field.
        /// </summary>
        public AspMvcPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Stores the format string unchanged. Several instances may be applied to the same
        /// assembly, property or field.
        /// </summary>
        public AspMvcViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// May be applied more than once to a property, field or parameter, each time naming one
    /// provider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// The name is kept as given and is exposed read-only through Name.
        /// </summary>
        public ValueProviderAttribute([NotNull] string name)
        {
            Name = name;
        }
        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    /// Allowed on parameters only, and it holds no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        public InvokerParameterNameAttribute() { }
    }

    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }
}
