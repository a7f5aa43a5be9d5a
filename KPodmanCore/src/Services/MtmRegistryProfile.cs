/*
 * Three registry profile values, implicitly numbered zero through two in declaration order.
 */
using System.Text.Json;

namespace KPodman.Core.Services;

public enum MtmRegistryProfile
{
    Mtm1,
    Mtm2,
    Trial,
}
