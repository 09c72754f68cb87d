/*
 * Pairs an account id string with its account type string in a small value type.
 */
namespace GarriNex.SandBox
{
    public struct AccountInfo
    {
        public string account_id;
        public string account_type;

        public AccountInfo(string _id, string _type)
        {
            account_id = _id;
            account_type = _type;
        }
    }
}
