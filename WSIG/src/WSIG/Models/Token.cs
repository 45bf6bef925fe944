/*
 * Entity kept in the in-memory token database; Id is its key by EF Core convention.
 */
namespace WSIG.Models
{
    public class Token
    {
        #region Properties
        public string TokenType {get; set;}
        public string Name { get; set; }
        public string Id {get; set;}
        #endregion
    }
}
