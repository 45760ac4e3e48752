/*
 * Copies a session's block browse into a name-to-number dictionary. Monitor looks a symbol's block
 * name up in it to get the block number it reads from.
 */
using System.Collections.Generic;
using AX.Simatic.OMS.Utils.SessionHandling;

namespace AX.Simatic.Monitor.OMSImplementation.PlcExplore
{
    internal class PlcBlockInfos : Dictionary<string, int>, IPlcBlockInfos
    {
        public PlcBlockInfos(IDictionary<string, int> blocks) : base(blocks)
        {
        }
    }

    internal static class PlcExplorer
    {
        /// <summary>
        /// Browses the PLC's blocks through the session.
        /// </summary>
        public static IPlcBlockInfos ExploreBlocks(this OmsSession omsSession) =>
            new PlcBlockInfos(omsSession.BrowseBlocks());
    }
}
