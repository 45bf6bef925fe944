/*
 * EF Core context that exposes tokens as TokenItems; Startup registers it with a scoped lifetime
 * against an in-memory database named Token.
 */
using Microsoft.EntityFrameworkCore;

namespace WSIG.Models
{
    public class TokenContext : DbContext
    {
        public TokenContext(DbContextOptions<TokenContext> options)
            : base(options)
        {
        }
        public DbSet<Token> TokenItems { get; set; }
    }
}
