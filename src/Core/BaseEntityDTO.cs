using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the DTOs that the info, data and sheet services hand to the client. It carries no
    /// column of its own: each DTO declares the columns of its screen.
    /// </summary>
    [Serializable]
    public abstract class BaseEntityDTO
    {
    }

    public static class BaseEntityDTOExtensions
    {
        /// <summary>
        /// Runs the given change step on the DTO, typed as the DTO's own class, and returns it.
        /// </summary>
        public static T Changes<T>(this T dto, Action<T> change) where T : BaseEntityDTO
        {
            if (change == null)
                throw new ArgumentNullException("change");
            change(dto);
            return dto;
        }

        /// <summary>
        /// A new TEntity with the DTO's values copied into the properties of the same name (the
        /// DTO-to-entity step of saving and approving a sheet).
        /// </summary>
        public static TEntity ConvertTo<TDTO, TEntity>(this TDTO dto) where TDTO : BaseEntityDTO where TEntity : new()
        {
            return EVMETOR.ESHOP5.AutoMapper.AutoMapperHelper.MapTo(dto, new TEntity());
        }
    }
}
