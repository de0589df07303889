/*
 * Serves two fixed in-memory Detail records as an OData entity set. Get returns them as a
 * queryable, so the EnableQuery filter applies the request's query options, such as $filter or
 * $top.
 */
using KenodGridWithOData.Models;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AspNet.OData;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace KenodGridWithOData.Controllers
{
    public class DetailController : ODataController
    {
        /// <summary>
        /// Static, so every request shares this list; nothing in this controller changes it.
        /// </summary>
        private static Collection<Detail> _store = new Collection<Detail>() { new Detail() { Id = 1, Name = "detail 1" }, new Detail() { Id = 2, Name = "detail 2" } };

        [EnableQuery]
        public IQueryable<Detail> Get()
        {
            return _store.AsQueryable<Detail>();
        }
        
    }
}
