/*
 * Keeps identical Hangfire jobs from piling up. OnCreating hashes the serialized job into a
 * SHA-256 hex key and, under a distributed lock, cancels creation when the key is already in a
 * storage set; otherwise it adds the key and stores it as a job parameter. OnPerformed reads that
 * parameter back and removes the key, so an equal job can be queued again.
 */
using System.Security.Cryptography;
using System.Text;
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.Storage;

namespace GALREVAN.Framework.Hangfire;

/// <summary>
/// Cancels the creation of a job whose type, method and arguments equal those of one that is still
/// queued or processing; the mark is taken away once that job has been performed.
/// </summary>
public class DisableMultipleQueuedItemsFilter : JobFilterAttribute, IClientFilter, IServerFilter
{
    private const string SetKey = "disable-multiple-queued-items";
    private const string ParameterName = "QueuedItemKey";

    public void OnCreating(CreatingContext context)
    {
        var data = InvocationData.SerializeJob(context.Job);
        // Two jobs share a key only when type, method, parameter types and arguments all match.
        var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{data.Type}|{data.Method}|{data.ParameterTypes}|{data.Arguments}")));
        // The lock makes check and add one step, so two clients creating the same job at once
        // cannot both pass.
        using (context.Connection.AcquireDistributedLock(SetKey, TimeSpan.FromSeconds(10)))
        {
            if (context.Connection.GetAllItemsFromSet(SetKey).Contains(key))
            {
                context.Canceled = true;
                return;
            }

            using var transaction = context.Connection.CreateWriteTransaction();
            transaction.AddToSet(SetKey, key);
            transaction.Commit();
        }
        context.SetJobParameter(ParameterName, key);
    }

    public void OnCreated(CreatedContext context)
    {
    }

    public void OnPerforming(PerformingContext context)
    {
    }

    public void OnPerformed(PerformedContext context)
    {
        var key = context.GetJobParameter<string>(ParameterName);
        // A job without the parameter put no key into the set, so there is nothing to remove.
        if (key == null)
        {
            return;
        }

        using var transaction = context.Connection.CreateWriteTransaction();
        transaction.RemoveFromSet(SetKey, key);
        transaction.Commit();
    }
}
