/*
 * Fills a two-column string table (Statistic, Value) for the connection ConnectionMgr holds, when
 * that is an RP1210 connection. SetProtocol and SetIsConnected supply state, and each UpdateStats
 * call rebuilds every row. The rows are three fixed ones, then one for each bus statistic read
 * from the adapter through Ioctl on a worker thread. When disconnected, or when there is no RP1210
 * connection, the table is emptied.
 */
using System.Data;
using System.Runtime.InteropServices;
using Pelroria.RP1210.Communication;
using Service.Data;
using Service.Properties;

namespace Shared.Stats
{
    /// <summary>
    /// The statistics of the open connection, one row each: protocol, connection speed, the
    /// no-data events raised, and the adapter's bus statistics.
    /// </summary>
    public class StatsDataTableViewModel
    {
        /// <summary>
        /// Capacity of the unmanaged buffer handed to the adapter: at most 32 statistics are read
        /// per update.
        /// </summary>
        private const int MAX_BUS_STATS = 32;
        /// <summary>
        /// These two parameter IDs get their own labels; any other ID is shown through
        /// StatsParameter with its number.
        /// </summary>
        private const uint BUS_STAT_MESSAGES_RECEIVED = 1;
        private const uint BUS_STAT_MESSAGES_TRANSMITTED = 2;

        private string? _protocol;
        private bool _isConnected;

        public StatsDataTableViewModel()
        {
            StatsDataTable.Columns.Add("Statistic", typeof(string));
            StatsDataTable.Columns.Add("Value", typeof(string));
        }

        public DataTable StatsDataTable { get; } = new DataTable("Stats");

        public void SetProtocol(string? protocol)
        {
            _protocol = protocol;
        }

        /// <summary>
        /// A closed connection has no statistics, so its rows are cleared.
        /// </summary>
        public void SetIsConnected(bool isConnected)
        {
            _isConnected = isConnected;
            if (!isConnected)
            {
                StatsDataTable.Clear();
            }
        }

        public async Task UpdateStats()
        {
            // The type pattern both tests and binds the connection. A closed state, a non-RP1210
            // connection or a missing RP1210 all end with an empty table.
            if (!_isConnected || ConnectionMgr.Connection is not RP1210Connection connection || connection.RP1210 is null)
            {
                StatsDataTable.Clear();
                return;
            }

            RP1210Impl rp1210 = connection.RP1210;
            // The read is awaited before Clear, so the table keeps its old rows while the adapter
            // is queried.
            List<SSTATUS> busStats = await Task.Run(() => ReadBusStats(rp1210));

            StatsDataTable.Clear();
            StatsDataTable.Rows.Add(Resources.StatsProtocol, _protocol);
            StatsDataTable.Rows.Add(Resources.StatsConnectionSpeed, connection.ConnectionSpeed);
            StatsDataTable.Rows.Add(Resources.StatsNoDataEvents, ConnectionMgr.OnNoDataRaised);
            foreach (SSTATUS status in busStats)
            {
                StatsDataTable.Rows.Add(BusStatName(status.ParameterID), status.Value);
            }
        }

        private static string BusStatName(uint parameterId)
        {
            return parameterId switch
            {
                BUS_STAT_MESSAGES_RECEIVED => Resources.StatsMessagesReceived,
                BUS_STAT_MESSAGES_TRANSMITTED => Resources.StatsMessagesTransmitted,
                _ => string.Format(Resources.StatsParameter, parameterId)
            };
        }

        /// <summary>
        /// The adapter's bus statistics of this client (RP1210 Ioctl GetBusStats); none when the
        /// adapter does not keep them.
        /// </summary>
        private static List<SSTATUS> ReadBusStats(RP1210Impl rp1210)
        {
            var busStats = new List<SSTATUS>();
            int statusSize = Marshal.SizeOf(typeof(SSTATUS));
            // Room for MAX_BUS_STATS entries, which the list structure points to. Both blocks are
            // freed in the finally block, including on the early return.
            IntPtr statuses = Marshal.AllocHGlobal(MAX_BUS_STATS * statusSize);
            IntPtr list = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SSTATUS_LIST_No_Alloc)));
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(new SSTATUS_LIST_No_Alloc { NumOfParams = MAX_BUS_STATS, StatusPtr = statuses }, list, false);
                // A nonzero result counts as failure and returns an empty list, so the table then
                // shows only the three fixed rows.
                if (rp1210.Ioctl(rp1210.ClientId, (uint)RP1210IoctlCommands.GetBusStats, IntPtr.Zero, list) != 0)
                {
                    return busStats;
                }

                var result = (SSTATUS_LIST_No_Alloc)Marshal.PtrToStructure(list, typeof(SSTATUS_LIST_No_Alloc));
                // NumOfParams is read back after the call, and Min keeps the loop inside the
                // buffer: a reported 40 still reads only 32 entries.
                for (int i = 0; i < Math.Min(result.NumOfParams, MAX_BUS_STATS); i++)
                {
                    // Entry i starts i * statusSize bytes into the buffer; for example, entry 2
                    // starts at 2 * statusSize.
                    busStats.Add((SSTATUS)Marshal.PtrToStructure(statuses + i * statusSize, typeof(SSTATUS)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(list);
                Marshal.FreeHGlobal(statuses);
            }

            return busStats;
        }
    }
}
