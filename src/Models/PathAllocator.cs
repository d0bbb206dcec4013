/*
 * Accumulates a filled share of a traced path. Each TryFilled call converts a size to a percent
 * through the tracer's distance lookup and adds it to a running total.
 */
using System.Collections.Generic;
using Scripts.API;

namespace Scripts.Models {
    public class PathAllocator {
        private readonly IPathTracer _tracer;
        private readonly List<(float, float)> _register;

        private float _filled;
        public PathAllocator(IPathTracer tracer) {
            _tracer = tracer;
            _register = new List<(float, float)>();
            _filled = 0f;
        }

        public void TryFilled(float size) {
            var perc =  _tracer.GetPercentByDistance(size);
            
            _filled += perc;
        }
    }
}
