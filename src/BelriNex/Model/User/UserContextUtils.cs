/*
 * Marks a user data block as modified by setting its integer index in the context's Modified set.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public static class UserContextUtils
    {
        public static void SetModified(this IUserContext context, UserBlock block)
        {
            context.Modified.Set((int)block);
        }
    }
}
