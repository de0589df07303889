/*
 * Exposes an in-memory Test list, shared by the whole process, as an OData entity set that
 * supports query, partial update, create and delete. The first controller instance seeds the list,
 * and one lock guards every later read and write. Patch takes the raw JSON body, deserializes it
 * into a Test, and copies onto the stored record only the properties the body names.
 */
using KenodGridWithOData.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KenodGridWithOData.Controllers
{
    public class TestController : ODataController
    {
        private static Collection<Test> _store = null;
        private static readonly object _lock = new object();

        public TestController()
        {
            lock (_lock)
            {
                // The check inside the lock seeds the list only once, even when several requests
                // construct controllers at the same time.
                if (_store == null)
                {
                    _store = new Collection<Test>();
                    for (int i = 1; i <= 5; i++)
                    {
                        // Odd ids get Property3 true (1, 3, 5), and every seed points to detail 1.
                        _store.Add(new Test() { Id = i, Property1 = string.Concat("test", i), Property2 = "detail 1", Property2_id = 1, Property3 = i % 2 == 1, Property4 = null });
                    }
                }
            }
        }

        [EnableQuery]
        public IQueryable<Test> Get()
        {
            // A copy is returned because the query runs after the lock is released; enumerating
            // the shared list then could race with writes from other requests.
            lock (_lock)
                return _store.ToList().AsQueryable<Test>();
        }
        
        [AcceptVerbs("PATCH")]
        public IActionResult Patch([FromODataUri] int key, [FromBody] JObject delta)
        {           
            if (!this.ModelState.IsValid)
                return this.BadRequest(this.ModelState);

            lock (_lock)
            {
                var entity = _store.FirstOrDefault(q => q.Id == key);
                if (entity == null)
                    return this.NotFound();
                int index = _store.IndexOf(entity);

                PatchDeltaToEntity(delta, entity);

                _store[index] = entity;

                HttpContext.Response.Headers.Add("Prefer", "return=representation");

                return Ok(entity);
            }
        }

        public IActionResult Post([FromBody]Test entity)
        {
            if (!this.ModelState.IsValid)
                return this.BadRequest(this.ModelState);

            lock (_lock)
            {
                // The new id is one more than the highest stored id, or 1 when the list is empty:
                // with ids 1, 2 and 5 it is 6. Any Id the client sent is overwritten.
                entity.Id = _store.Select(q => q.Id).DefaultIfEmpty(0).Max() + 1;

                _store.Add(entity);
            }

            return Created(entity);
        }

        /// <summary>
        /// Returns 404 when no record has the key; otherwise removes it and returns 204.
        /// </summary>
        public IActionResult Delete([FromODataUri] int key)
        {
            lock (_lock)
            {
                Test obj = _store.FirstOrDefault(q => q.Id == key);
                if (obj == null)
                    return this.NotFound();
                _store.Remove(obj);
            }

            return NoContent();
        }

        /// <summary>
        /// A body of {"Property1":"x"} changes only Property1. The deserialized object's other
        /// properties hold defaults, but they are never copied.
        /// </summary>
        private void PatchDeltaToEntity(JObject delta, Test entity)
        {            
            Test typedObject = JsonConvert.DeserializeObject<Test>(delta.ToString());
            IList<string> propsToUpdate = delta.Properties().Select(q => q.Name).ToList();

            foreach (var prop in propsToUpdate)
            {
                // Names match property names in any case; others, such as annotations, are skipped.
                PropertyInfo thisProp = entity.GetType().GetProperty(prop, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (thisProp == null)
                    continue;
                // The value is read from the typed object, so JSON text has already been converted
                // to the property's type, for example a date string to DateTimeOffset.
                object value = thisProp.GetValue(typedObject,null);
                thisProp.SetValue(entity, value);
            }
        }
    }
}
