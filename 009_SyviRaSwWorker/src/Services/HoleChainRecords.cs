using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO.Compression;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Start and End hold the end points' coordinates beside their vertex objects; IsLine marks a
/// straight segment, otherwise the edge is curved.
/// </summary>
internal sealed record ViewSegment(object Edge, object StartVertex, double[] Start, object EndVertex, double[] End, bool IsLine);

/// <summary>
/// Only End is required; Start, Edge and Tip may be null, and Edge alone carries both its ends.
/// </summary>
internal sealed record HoleChain((object Entity, double At)? Start, (object Entity, double At) End,
                                 (object Entity, double From, double To)? Edge,
                                 (object Entity, double At)? Tip);
