/*
 * Declares an empty TransactionData class that has no members.
 */
namespace ElsaVio
{
    class TransactionData
    {
    }
}
