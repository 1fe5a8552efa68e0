/*
 * Describes a request to show a view model of a given type. It works out from the type's
 * interfaces which parameter and result types that view model takes. The public constructor checks
 * the type and the parameter. Copy goes through the private constructor, which copies every field
 * without checking again.
 */
using System.Linq;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class ViewModelRequest : ViewPresenterRequest<IViewModel>
{
    [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
    public Type ViewModelType { get; }
    public Type ParameterType { get; }
    public object? Parameter { get; }
    public Type? ResultType { get; }

    public ViewModelRequest(
        [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
        Type viewModelType, object? parameter = null, IViewPresenterOptions? options = null)
        : base(options)
    {
        if (viewModelType is null)
            throw new ArgumentNullException(nameof(viewModelType));
        if (!typeof(IViewModel).IsAssignableFrom(viewModelType))
            throw new ArgumentException(nameof(viewModelType));

        // The two lookups below use SingleOrDefault, so a type implementing
        // IViewModelWithParameter<> or IViewModelWithResult<> with two different type arguments
        // throws InvalidOperationException, and a type implementing neither gets null.
        ViewModelType = viewModelType;

        // determine the parameter type of view model
        ParameterType = viewModelType.GetInterfaces()
            .Where(it => it.IsGenericType && it.GetGenericTypeDefinition() == typeof(IViewModelWithParameter<>))
            .Select(it => it.GetGenericArguments().FirstOrDefault())
            .SingleOrDefault();

        // A parameter is kept only when the view model declares a parameter type and the parameter
        // is an instance of it. A view model implementing IViewModelWithParameter<string> throws
        // when given null or an int, and a view model without that interface throws when given any
        // non-null parameter.
        if (parameter is not null || ParameterType is not null)
        {
            if (parameter is not null && ParameterType is not null && ParameterType.IsInstanceOfType(parameter))
                Parameter = parameter;
            else
                throw new ArgumentException(nameof(parameter));
        }

        // determine the result type of view model
        ResultType = viewModelType.GetInterfaces()
            .Where(it => it.IsGenericType && it.GetGenericTypeDefinition() == typeof(IViewModelWithResult<>))
            .Select(it => it.GetGenericArguments().FirstOrDefault())
            .SingleOrDefault();
    }

    /// <summary>
    /// Appends the view model's full type name to the base request's text.
    /// </summary>
    public override string ToString()
        => $"{base.ToString()} --> {ViewModelType?.FullName}";

    /// <summary>
    /// The copy shares the same Parameter object and Options; only the request wrapper is new.
    /// </summary>
    public ViewModelRequest Copy()
        => new ViewModelRequest(ViewModelType, ParameterType, Parameter, ResultType, Options);

    /// <summary>
    /// Trusts its arguments as they come from an already-checked request and does no validation.
    /// </summary>
    private ViewModelRequest(
        [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
        Type viewModelType, Type? parameterType, object? parameter, Type? resultType, IViewPresenterOptions? options)
        : base(options)
    {
        ViewModelType = viewModelType;
        ParameterType = parameterType;
        Parameter = parameter;
        ResultType = resultType;
    }
}
