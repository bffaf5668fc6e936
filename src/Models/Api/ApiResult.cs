/*
 * Pairs an ErrorResponse with a Data payload of type T; nothing here requires either to be set.
 */
namespace Torrivan.Models.Api
{
    public class ApiResult<T>
    {
        public ErrorResponse Error { get; set; }
        public T Data { get; set; }
    }
}
