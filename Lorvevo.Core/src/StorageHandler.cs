/*
 * Declares a parameterless delegate type that returns a bool.
 */
using Lorvevo.Models.Rest;
using Lorvevo.Services;

namespace Lorvevo
{
    public delegate bool HasInternetConnection();
}
