/*
 * Outcome states for a transaction, numbered in declaration order from 0.
 */
namespace Models.Enums
{
    public enum TransactionState
    {
        succeeded,
        pending,
        failed
    }
}
