// Stand-in for Microsoft.WindowsAzure.MobileServices.Query.MobileServiceTableQueryDescription (Azure
// Mobile Apps client): names the local-store table to read. Only whole-table reads (no OData query)
// are supported. Not a port of the client.
using System;

namespace Microsoft.WindowsAzure.MobileServices.Query
{
    public sealed class MobileServiceTableQueryDescription
    {
        MobileServiceTableQueryDescription(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        public static MobileServiceTableQueryDescription Parse(string tableName, string query)
        {
            if (!string.IsNullOrEmpty(query))
                throw new NotSupportedException("Only whole-table reads are supported.");
            return new MobileServiceTableQueryDescription(tableName);
        }
    }
}
