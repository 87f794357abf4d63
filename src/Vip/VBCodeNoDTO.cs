/*
 * Adds no members of its own; everything it carries comes from BaseItemDTO.
 */
using EVMETOR.ESHOP5.Entity;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VBCodeNoDTO : BaseItemDTO
    {
       

    }
}
