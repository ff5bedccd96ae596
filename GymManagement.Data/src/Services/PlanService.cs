/*
 * Reads and writes plans along with their per-duration price presets, translating between Core
 * Plan models and Data entities through a GymDbContext that each instance creates and keeps.
 * Removing a plan never deletes a row: Delete forwards to Deactivate, which only clears IsActive,
 * so members that point at the plan keep a valid PlanId. Activate sets IsActive back on. GetAll
 * and GetById copy every preset field, whereas member listings carry only a plan's base fields.
 */
using GymManagement.Core.Interfaces;
using GymManagement.Core.Models;
using GymManagement.Data.Context;
using Microsoft.EntityFrameworkCore;

namespace GymManagement.Data.Services;

public class PlanService : IPlanService
{
    private readonly GymDbContext _context = new GymDbContext();

    /// <summary>
    /// Inactive plans are included, so callers that list plans for selection must filter on
    /// IsActive themselves.
    /// </summary>
    public IEnumerable<Plan> GetAll()
        => _context.Plans
            .Select(p => new Plan
            {
                Id = p.Id,
                Name = p.Name,
                DurationInDays = p.DurationInDays,
                Price = p.Price,
                IsActive = p.IsActive,
                HasOneMonth = p.HasOneMonth,
                OneMonthPrice = p.OneMonthPrice,
                HasThreeMonths = p.HasThreeMonths,
                ThreeMonthsPrice = p.ThreeMonthsPrice,
                HasSixMonths = p.HasSixMonths,
                SixMonthsPrice = p.SixMonthsPrice,
                HasTwelveMonths = p.HasTwelveMonths,
                TwelveMonthsPrice = p.TwelveMonthsPrice
            })
            .ToList();

    public Plan? GetById(int id)
    {
        // Returns null when no plan has this Id, and callers must check for that.
        var entity = _context.Plans.FirstOrDefault(p => p.Id == id);
        if (entity == null) return null;

        return new Plan
        {
            Id = entity.Id,
            Name = entity.Name,
            DurationInDays = entity.DurationInDays,
            Price = entity.Price,
            IsActive = entity.IsActive,
            HasOneMonth = entity.HasOneMonth,
            OneMonthPrice = entity.OneMonthPrice,
            HasThreeMonths = entity.HasThreeMonths,
            ThreeMonthsPrice = entity.ThreeMonthsPrice,
            HasSixMonths = entity.HasSixMonths,
            SixMonthsPrice = entity.SixMonthsPrice,
            HasTwelveMonths = entity.HasTwelveMonths,
            TwelveMonthsPrice = entity.TwelveMonthsPrice
        };
    }

    /// <summary>
    /// The generated Id is not copied back, so plan.Id keeps the value the caller passed in.
    /// </summary>
    public void Add(Plan plan)
    {
        var entity = new Entities.Plan
        {
            Name = plan.Name,
            DurationInDays = plan.DurationInDays,
            Price = plan.Price,
            IsActive = plan.IsActive,
            HasOneMonth = plan.HasOneMonth,
            OneMonthPrice = plan.OneMonthPrice,
            HasThreeMonths = plan.HasThreeMonths,
            ThreeMonthsPrice = plan.ThreeMonthsPrice,
            HasSixMonths = plan.HasSixMonths,
            SixMonthsPrice = plan.SixMonthsPrice,
            HasTwelveMonths = plan.HasTwelveMonths,
            TwelveMonthsPrice = plan.TwelveMonthsPrice
        };

        _context.Plans.Add(entity);
        _context.SaveChanges();
    }

    public void Update(Plan plan)
    {
        // A plan that is not found is ignored without any error.
        var entity = _context.Plans.Find(plan.Id);
        if (entity == null) return;

        entity.Name = plan.Name;
        entity.DurationInDays = plan.DurationInDays;
        entity.Price = plan.Price;
        entity.IsActive = plan.IsActive;
        entity.HasOneMonth = plan.HasOneMonth;
        entity.OneMonthPrice = plan.OneMonthPrice;
        entity.HasThreeMonths = plan.HasThreeMonths;
        entity.ThreeMonthsPrice = plan.ThreeMonthsPrice;
        entity.HasSixMonths = plan.HasSixMonths;
        entity.SixMonthsPrice = plan.SixMonthsPrice;
        entity.HasTwelveMonths = plan.HasTwelveMonths;
        entity.TwelveMonthsPrice = plan.TwelveMonthsPrice;
        _context.SaveChanges();
    }

    /// <summary>
    /// Clearing the flag keeps the row, so payments and members that refer to this plan stay
    /// intact.
    /// </summary>
    public void Deactivate(int id)
    {
        var entity = _context.Plans.Find(id);
        if (entity == null) return;

        entity.IsActive = false;
        _context.SaveChanges();
    }

    /// <summary>
    /// If the plan is already active, SaveChanges finds no change and writes nothing.
    /// </summary>
    public void Activate(int id)
    {
        var entity = _context.Plans.Find(id);
        if (entity == null) return;

        entity.IsActive = true;
        _context.SaveChanges();
    }

    // Deactivates the plan instead of removing it
    public void Delete(int id) => Deactivate(id);
}
