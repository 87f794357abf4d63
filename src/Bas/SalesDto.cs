namespace EVMETOR.ESHOP5.Application.Bas
{
}
