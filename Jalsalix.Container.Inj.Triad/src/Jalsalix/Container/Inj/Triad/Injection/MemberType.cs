/*
 * Kind of member an injectoid wraps: a method, a property or a field.
 */
namespace Jalsalix.Container.Inj.Triad.Injection
{
  public enum MemberType
  {
    Method,
    Property,
    Field
  }
}
