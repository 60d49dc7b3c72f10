// Stand-in for the game catalog server and its client (AccountAccess.GetRequired() ->
// MasterServerClient.GetItems). It reads the catalog from catalog.xml in the app's base directory
// (copied there from stubs/catalog.xml), written with the project's Serializer and KnownDtoTypes.
// Every item answers IsPurchased = false, unless a test has called MarkPurchased(id) for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BelnoFen.Launcher.Core.MasterServer.DTO;

public static class AccountAccess
{
    private static readonly MasterServerClient Client = new MasterServerClient();

    public static MasterServerClient GetRequired()
    {
        return Client;
    }
}

public sealed class MasterServerClient
{
    private static readonly HashSet<int> PurchasedIds = new HashSet<int>();

    private static string GetCatalogPath()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.xml");
    }

    /// <summary>
    /// For tests only: from now on the item with this id answers IsPurchased = true.
    /// </summary>
    internal static void MarkPurchased(int id)
    {
        lock (PurchasedIds)
        {
            PurchasedIds.Add(id);
        }
    }

    /// <summary>
    /// Answers on a thread-pool thread, as a server request would; a catalog that cannot be read
    /// gives a response without a value.
    /// </summary>
    public void GetItems(Action<ApiResponse<ItemDTO[]>> callback)
    {
        ThreadPool.QueueUserWorkItem(_ => callback(ReadItems()));
    }

    private static ApiResponse<ItemDTO[]> ReadItems()
    {
        ItemDTO[] items;
        try
        {
            items = Serializer.Deserialize<ItemDTO[]>(File.ReadAllText(GetCatalogPath()), KnownDtoTypes.Types);
        }
        catch (Exception)
        {
            return new ApiResponse<ItemDTO[]>();
        }

        lock (PurchasedIds)
        {
            foreach (var item in items)
            {
                item.IsPurchased = PurchasedIds.Contains(item.Id);
            }
        }

        return new ApiResponse<ItemDTO[]>(items);
    }
}
