/*
 * Newtonsoft.Json model of one product entry, where only members marked JsonProperty are
 * serialized, plus a sign-off routine. SignOff starts every web API sign-off at once and waits for
 * all of them. It then runs each clear-cookie sign-off in order and reports true only if every
 * step did.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalsalix.Container.Inj.Triad.ManifestModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ProductModel
    {
        [JsonProperty("Order")]
        public int Order { get; set; }

        [JsonProperty("Manifest")]
        public ManifestModel Manifest { get; set; }

        [JsonProperty("Metadata")]
        public MetadataModel Metadata { get; set; }

        [JsonProperty("Bootstrap")]
        public BootstrapModel Bootstrap { get; set; }

        [JsonProperty("BackgroundFeature")]
        public BackgroundFeature BackgroundFeature { get; set; }

        /// <summary>
        /// Has no JsonProperty, so under opt-in serialization it is runtime state only.
        /// </summary>
        public bool Opened { get; set; }
        

        public async Task<bool> SignOff()
        {
            
            var signoffMethods = Bootstrap?.SignoffMethods;
            var resultList = new List<bool>{ };
            if (signoffMethods != null)
            {
                List<Task<bool>> asyncTasks = new List<Task<bool>> { };

                foreach (var webApiSignOffModel in signoffMethods.WebApiMethods)
                {
                    Task<bool> task = webApiSignOffModel.SignOff();
                    asyncTasks.Add(task);
                }
                // If any web API task throws, this await rethrows and the clear-cookie sign-offs
                // below never run.
                var webApiResultList = await Task.WhenAll(asyncTasks);
                resultList.AddRange(webApiResultList);
                foreach (var clearCookieSignOffModel in signoffMethods.ClearCookieMethods)
                {
                    var result = clearCookieSignOffModel.SignOff();
                    resultList.Add(result);
                }
            }
            // All over an empty list is true, so a product with no Bootstrap or no sign-off
            // methods counts as signed off.
            return resultList.All(x => x);
        }
    }
}
