/*
 * Declares a contract for handing one untyped value to Invoke.
 */
using System.Linq.Expressions;

public interface IValEvent
{
    void Invoke(object obj);
}
