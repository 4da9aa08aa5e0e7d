/*
 * The server side of the endpoint list page: the configured entries over IDBWedge as JSON. Bodies
 * are read with Newtonsoft so that DataSinkDataConverter picks the endpoint type from "Type".
 * While the settings are locked IDBWedge refuses every change and lists safe copies. Error log
 * entries about an endpoint are kept for it under /api/errors until cleared.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Models.DataSinks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace DBWedgeMvc
{
    public static class SinkEndpoints
    {
        public static void MapSinkEndpoints(this IEndpointRouteBuilder app, IDBWedge wedge)
        {
            app.MapGet("/api/sinks", context => Answer(context, wedge.GetDataSinks()));
            app.MapPost("/api/sinks", async context =>
            {
                var sink = await Read<DataSinkData>(context);
                wedge.AddOrUpdateDataSink(sink);
                await Answer(context, sink);
            });
            app.MapPut("/api/sinks", async context =>
            {
                wedge.SetDataSinks(await Read<List<DataSinkData>>(context));
                await Answer(context, wedge.GetDataSinks());
            });
            app.MapPost("/api/sinks/{id}/pause", context => Change(context, wedge, wedge.PauseDataSink));
            app.MapPost("/api/sinks/{id}/resume", context => Change(context, wedge, wedge.ResumeDatasink));
            app.MapDelete("/api/sinks/{id}", context => Change(context, wedge, wedge.RemoveDataSink));

            // An error log entry about an endpoint shows at that endpoint until it is cleared.
            var errors = new ConcurrentDictionary<string, string>();
            wedge.LogEntry += (sender, entry) =>
            {
                if (entry.IsError && entry.AffectedId != null)
                {
                    errors[entry.AffectedId] = entry.Message;
                }
            };
            app.MapGet("/api/errors", context => Answer(context, errors));
            app.MapDelete("/api/errors/{id}", context =>
            {
                errors.TryRemove((string)context.Request.RouteValues["id"], out _);
                return Answer(context, errors);
            });
        }

        private static Task Change(HttpContext context, IDBWedge wedge, System.Action<DataSinkData> change)
        {
            var sink = wedge.GetDataSinks().SingleOrDefault(e => e.Id == (string)context.Request.RouteValues["id"]);
            if (sink == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            }
            change(sink);
            return Answer(context, wedge.GetDataSinks());
        }

        private static async Task<T> Read<T>(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static Task Answer(HttpContext context, object result)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }
    }
}
