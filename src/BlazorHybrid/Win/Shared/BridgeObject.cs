/*
 * Holds a per-instance identifier that is a random GUID string assigned at construction.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows.Threading;

namespace BlazorHybrid.Win.Shared
{
    public class BridgeObject
    {
        public string MacAddress { get; set; } = Guid.NewGuid().ToString();
    }
}
