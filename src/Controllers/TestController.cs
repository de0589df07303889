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
        /// <summary>
        /// Static so data survives across requests, since a new controller is built per request.
        /// </summary>
        private static Collection<Test> _store = null;

        public TestController()
        {
            // Seeds only once; later instances reuse the same records, e.g. ids 1 to 5 with odd
            // ids true.
            if (_store == null)
            {
                _store = new Collection<Test>();
                for (int i = 1; i <= 5; i++)
                {
                    _store.Add(new Test() { Id = i, Property1 = string.Concat("test", i), Property2 = "detail 1", Property2_id = 1, Property3 = i % 2 == 1, Property4 = null });
                }
            }
        }

        [EnableQuery]
        public IQueryable<Test> Get()
        {
            return _store.AsQueryable<Test>();
        }
        
        [AcceptVerbs("PATCH")]
        public IActionResult Patch([FromODataUri] int key, [FromBody] JObject delta)
        {           
            if (!this.ModelState.IsValid)
                return this.BadRequest(this.ModelState);

            // First throws when no record has the key, so an unknown id fails instead of returning
            // not found.
            var entity = _store.First(q => q.Id == key);
            int index = _store.IndexOf(entity);

            PatchDeltaToEntity(delta, entity);

            _store[index] = entity;

            HttpContext.Request.HttpContext.Response.Headers.Add("Prefer", "return=representation");

            return Ok(entity);
        }

        /// <summary>
        /// Client-sent Id is overwritten; new id is the current maximum plus one, e.g. 6 after the
        /// seed, or 1 when empty.
        /// </summary>
        public IActionResult Post([FromBody]Test entity)
        {
            int Max = _store.Select(q => q.Id).DefaultIfEmpty(0).Max() + 1;
            entity.Id = Max;

            _store.Add(entity);

            return Created(entity);
        }

        public IActionResult Delete([FromODataUri] int key)
        {
            // First throws for an unknown key, as in Patch.
            Test obj = _store.First(q => q.Id == key);
            _store.Remove(obj);

            return NoContent();
        }

        /// <summary>
        /// Copies only the properties named in the JSON body, so omitted properties keep their
        /// values.
        /// </summary>
        private void PatchDeltaToEntity(JObject delta, Test entity)
        {            
            Test typedObject = JsonConvert.DeserializeObject<Test>(delta.ToString());
            IList<string> propsToUpdate = delta.Properties().Select(q => q.Name).ToList();

            foreach (var prop in propsToUpdate)
            {
                // Names must match property names exactly in case, otherwise GetProperty returns
                // null and the copy fails.
                PropertyInfo thisProp = entity.GetType().GetProperty(prop);
                object value = thisProp.GetValue(typedObject,null);
                thisProp.SetValue(entity, value);
            }
        }
    }
}
