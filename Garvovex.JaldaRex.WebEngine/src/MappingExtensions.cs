/*
 * AutoMapper helpers meant to be chained onto a CreateMap call. Each registers an extra map on the
 * same profile for the same type pair and returns the original expression, so later ForMember
 * calls still target the first map. The paged helpers add page-to-response maps, and the inverted
 * helper adds the reverse map.
 */
namespace Garvovex.JaldaRex.WebEngine {
	using Garvovex.JaldaRex.Repo.Model;
	using Garvovex.JaldaRex.WebEngine.Model;

	using AutoMapper;
	using System.Linq;

	public static class MappingExtensions
	{
		public static IMappingExpression<TSrc, TDest> IncludePagedResultMapping<TSrc, TDest>(this IMappingExpression<TSrc, TDest> expression, IProfileExpression c)
		{
			// Filling List maps each Result item through a TSrc-to-TDest map, so that map must
			// also be registered.
			c.CreateMap<DataPage<TSrc>, PagedResponse<TDest>>()
			.ForMember(dest => dest.List, opt => opt.MapFrom(src => src.Result.ToArray()))
			.ForMember(dest => dest.Total, opt => opt.MapFrom(src => src.Total));

			return expression;
		}

		public static IMappingExpression<TSrc, TDest> IncludeListResultMapping<TSrc, TDest>
			(this IMappingExpression<TSrc, TDest> expression, IProfileExpression c)
		{
			c.CreateMap<ApiDataPage<TSrc>, ApiPagedResponse<TDest>>()
				.ForMember(dest => dest.Items, opt => opt.MapFrom(src => src.Result.ToArray()))
				.ForMember(dest => dest.TotalItems, opt => opt.MapFrom(src => src.Total));

			return expression;
		}
		
		public static IMappingExpression<TSrc, TDest> CreateInvertedMapping<TSrc, TDest>
			(this IMappingExpression<TSrc, TDest> expression, IProfileExpression c)
		{
			// This is a plain reverse map with default member matching, and ForMember settings on
			// the forward map are not carried over.
			c.CreateMap<TDest, TSrc>();

			return expression;
		}
	}
}
