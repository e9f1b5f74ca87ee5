/*
 * Registry row joining a product to a platform and channel name, with its published versions
 * loaded lazily from the owning registry. The three columns share one unique index name, making
 * the triple unique in SQLite. Insert and update require that the referenced product exists, and
 * delete requires that no versions remain. The validator expects "DataStore" and "ActionType" in
 * the root context data.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public class ProductChannel : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// ProductId holds the integer Id of a Product row, not its ProductId string.
        /// </summary>
        [NotNull, Unique(Name = "UX_ProductChannel")]
        public int ProductId { get; set; }

        [NotNull, Unique(Name = "UX_ProductChannel")]
        public string Platform { get; set; }

        [NotNull, Unique(Name = "UX_ProductChannel")]
        public string Channel { get; set; }

        private IEnumerable<ProductVersion> _productVersions = null;
        private Product _product;

        [JsonIgnore]
        public Product Product
        {
            get
            {
                if (_product == null)
                {
                    // Unlike the other lazy lookups, this has no null check on the owner, so the
                    // channel must be owned before Product is read. A null result is not cached.
                    _product = _dbModel.GetProduct(ProductId);
                }
                return _product;
            }
        }

        [JsonIgnore]
        public IEnumerable<ProductVersion> Versions
        {
            get
            {
                if (_productVersions == null)
                {
                    // Cached once non-null, so versions added later through the registry are not
                    // seen by this instance.
                    _productVersions = _dbModel?.GetVersionsForProductChannel(Id);
                }
                return _productVersions;
            }
        }

        [JsonIgnore]
        public ProductVersion GetLatestVersion
        {
            get
            {
                // Sorting by PublishedDate and taking the last item gives the newest version, or
                // null when there are none.
                return Versions.OrderBy(v => v.PublishedDate).LastOrDefault();
            }
        }

        internal override bool CanDelete()
        {
            return (this.Versions == null || !this.Versions.Any());
        }

        internal override bool CanInsertOrUpdate()
        {
            // Reading Product here needs an owning registry.
            return this.Product != null;
        }

        public class ProductChannelValidator : AbstractValidator<ProductChannel>
        {
            public ProductChannelValidator()
            {
                RuleFor(pc => pc.ProductId).NotNull();
                RuleFor(pc => pc.Platform).NotNull();
                RuleFor(pc => pc.Channel).NotNull();

                // Requires an existing product whose integer Id matches, checked against the data
                // store.
                RuleFor(pc => pc.ProductId)
                    .Must((ProductChannel productChannel, int productId, ValidationContext<ProductChannel> context) =>
                    {
                        return ((ITDUpdaterRegistry)context.RootContextData["DataStore"]).Products.Any(p => p.Id == productId);
                    });

                RuleFor(pc => pc.ProductId)
                    .Must((ProductChannel productChannel, int productId, ValidationContext<ProductChannel> context) =>
                    {
                        return !((ITDUpdaterRegistry)context.RootContextData["DataStore"]).ProductChannels.Any(p => p.ProductId == productId && p.Platform.Equals(productChannel.Platform) && p.Channel.Equals(productChannel.Channel));
                    })
                    .When((pc, context) =>
                    {
                        var existingProductChannel = ((ITDUpdaterRegistry)context.RootContextData["DataStore"]).GetProductChannel(pc.Id);
                        // Runs on insert or when any of ProductId, Platform or Channel changes.
                        // Example: updating (5, "win", "beta") to (5, "win", "stable") checks the
                        // new triple. If no stored row exists, the first negated test is true and
                        // the Channel test is never reached.
                        return (context.RootContextData["ActionType"].Equals("Insert") || !(pc.ProductId == existingProductChannel?.ProductId && pc.Platform.Equals(existingProductChannel.Platform)) || !pc.Channel.Equals(existingProductChannel.Channel));
                    })
                    .WithMessage(ProductChannel => $"A ProductChannel with a ProductId of '{ProductChannel.ProductId}', for Platform '{ProductChannel.Platform}' with Channel '{ProductChannel.Channel}' is already present in the data store.");
            }
        }
    }
}
