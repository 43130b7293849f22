/*
 * The request has no fields, and the reply carries one integer Count.
 */
namespace GarteLix.MSG
{
    public class GetUsersCountREQ
    {

    }
   public class GetUsersCountANS{
       public int Count { get; set; }
   }
}
